using FirstFloor.ModernUI.Presentation;

namespace Torlatro.Injection.ModernUI
{
	/// <summary>
	/// handles automatic injection upon initialization
	/// </summary>
	public abstract class InjectedNotifyPropertyChanged : NotifyPropertyChanged, IInjectable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InjectedNotifyPropertyChanged"/> class.
		/// </summary>
		public InjectedNotifyPropertyChanged() : base()
		{
			this.Inject();
		}
	}
}
