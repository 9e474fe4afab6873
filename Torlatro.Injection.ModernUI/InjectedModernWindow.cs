using FirstFloor.ModernUI.Windows.Controls;

namespace Torlatro.Injection.ModernUI
{
	/// <summary>
	/// An injected Modern UI window
	/// </summary>
	public class InjectedModernWindow : ModernWindow, IInjectable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InjectedModernWindow"/> class.
		/// </summary>
		public InjectedModernWindow() : base()
		{
			this.Inject();
		}
	}
}
