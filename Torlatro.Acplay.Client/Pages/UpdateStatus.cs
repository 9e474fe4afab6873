/*
 * Three update-check states, whose default underlying values are Checking 0, NoNewVersion 1 and
 * HasNewVersion 2.
 */
namespace Torlatro.Acplay.Client.Pages
{
  public enum UpdateStatus { Checking, NoNewVersion, HasNewVersion }
}
