using System;

namespace Torlatro.Acplay.Client.Annotations
{
  /// <summary>
  /// Marks the method that raises PropertyChanged; a code-analysis hint with no effect at run time.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
  }
}
