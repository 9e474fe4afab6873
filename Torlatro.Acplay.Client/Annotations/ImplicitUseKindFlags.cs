/*
 * Bit flags for implicit-use kinds; Default is Access | Assign |
 * InstantiatedWithFixedConstructorSignature, which is 1 + 2 + 4 = 7.
 */
using System;

namespace Torlatro.Acplay.Client.Annotations
{
  [Flags]
  public enum ImplicitUseKindFlags { Default = Access | Assign | InstantiatedWithFixedConstructorSignature, Access = 1, Assign = 2, InstantiatedWithFixedConstructorSignature = 4, InstantiatedNoFixedConstructorSignature = 8 }
}
