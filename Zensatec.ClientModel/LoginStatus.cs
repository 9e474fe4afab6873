/*
 * Sign-in stages a LoginResult moves through: Guest, Logging, LoggedIn.
 */
namespace Zensatec.ClientModel
{
    public enum LoginStatus
    {
        Guest,
        Logging,
        LoggedIn
    }
}
