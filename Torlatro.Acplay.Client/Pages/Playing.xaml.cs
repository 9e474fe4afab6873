/*
 * Shows the play page in the dark theme and restores the light theme when it is left. Leaving
 * parks the FrameHelperManager's host key-down handler in a field and clears it, and the next
 * arrival hands it back, so that handler only runs while this page is current.
 */
using Zensatec.ClientModel;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using Torlatro.EventService;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using System;
using System.Windows.Input;
using Torlatro.Acplay.Client.Runtime;

namespace Torlatro.Acplay.Client.Pages
{
	public partial class Playing : InjectedUserControl, IContent
	{
		/// <summary>
		/// Holds the parked handler only between leaving this page and returning to it; it is null
		/// at all other times.
		/// </summary>
		private Action<object, KeyEventArgs> _hostKeyDownNavigatingAway;

		[Inject]
		public IFrameHelperManager FrameHelperManager
		{
			get;
			set;
		}

		public Playing()
		{
			this.InitializeComponent();
		}

		public void OnFragmentNavigation(FragmentNavigationEventArgs e)
		{
		}

		public void OnNavigatedFrom(NavigationEventArgs e)
		{
			AppearanceManager.Current.ThemeSource = AppearanceManager.LightThemeSource;
			if (this.FrameHelperManager.HostKeyDown != null)
			{
				this._hostKeyDownNavigatingAway = this.FrameHelperManager.HostKeyDown;
				this.FrameHelperManager.HostKeyDown = null;
			}
			// Queued with no payload, after the handler has been detached.
			EventHub.Enqueue<object>(EVENT_ID.NAVIGATE_AWAY_FROM_PLAY, null, null);
		}

		public void OnNavigatedTo(NavigationEventArgs e)
		{
			AppearanceManager.Current.ThemeSource = AppearanceManager.DarkThemeSource;
			if (this._hostKeyDownNavigatingAway != null)
			{
				this.FrameHelperManager.HostKeyDown = this._hostKeyDownNavigatingAway;
				this._hostKeyDownNavigatingAway = null;
			}
		}

		public void OnNavigatingFrom(NavigatingCancelEventArgs e)
		{
		}
	}
}
