using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Injection.ModernUI
{
	/// <summary>
	/// Provides start up service for injecting when instantiating controls
	/// </summary>
	public class InjectedUserControl : UserControl, IInjectable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InjectedUserControl"/> class.
		/// </summary>
		public InjectedUserControl() : base()
		{
			this.Inject();
		}
	}
}
