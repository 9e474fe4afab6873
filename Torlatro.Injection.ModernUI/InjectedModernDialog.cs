using FirstFloor.ModernUI.Windows.Controls;

namespace Torlatro.Injection.ModernUI
{
	/// <summary>
	/// An injected Modern UI dialog
	/// </summary>
	public class InjectedModernDialog : ModernDialog, IInjectable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InjectedModernDialog"/> class.
		/// </summary>
		public InjectedModernDialog() : base()
		{
			this.Inject();
		}
	}
}
