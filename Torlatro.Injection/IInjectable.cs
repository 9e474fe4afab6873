using System.Reflection;

namespace Torlatro.Injection
{
	/// <summary>
	/// An object whose [Inject] properties are filled by <see cref="InjectableExtensions.Inject"/>.
	/// </summary>
	public interface IInjectable
	{
	}

	public static class InjectableExtensions
	{
		/// <summary>
		/// Sets every public [Inject] property of the target, inherited ones too, to the instance bound
		/// to the property's type in <see cref="InjectionContext.Default"/>.
		/// </summary>
		public static void Inject(this IInjectable target)
		{
			foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.CanWrite && property.IsDefined(typeof(InjectAttribute), true))
				{
					object value = InjectionContext.Default.Resolve(property.PropertyType);
					if (value != null)
					{
						property.SetValue(target, value, null);
					}
				}
			}
		}
	}
}
