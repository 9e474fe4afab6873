using System.Windows;

namespace Torlatro.Injection.ModernUI
{
	/// <summary>
	/// An injected WPF window
	/// </summary>
	public class InjectedWindow : Window, IInjectable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InjectedWindow"/> class.
		/// </summary>
		public InjectedWindow() : base()
		{
			this.Inject();
		}
	}
}
