/*
 * Bit flags for implicit-use targets; Default equals Itself (1), and WithMembers is 1 | 2 = 3.
 */
using System;

namespace Torlatro.Acplay.Client.Annotations
{
  [Flags]
  public enum ImplicitUseTargetFlags { Default = Itself, Itself = 1, Members = 2, WithMembers = Itself | Members }
}
