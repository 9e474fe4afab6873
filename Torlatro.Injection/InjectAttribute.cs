using System;

namespace Torlatro.Injection
{
	/// <summary>
	/// Marks a property that is filled from <see cref="InjectionContext.Default"/> by the binding of its type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectAttribute : Attribute
	{
	}
}
