/*
 * Runs the welcome page's startup work each time the control loads. Every load stores the frame
 * that holds this page as the home frame. Three flags make the command-line load event, the trace
 * web view's source and the view model's initialisation run only on the first load, even if Loaded
 * fires again.
 */
using Zensatec.ClientModel;
using FirstFloor.ModernUI.Windows.Navigation;
using Torlatro.Acplay.Client.Runtime;
using Torlatro.EventService;
using Torlatro.EventService.Event;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using System;
using System.Linq;
using System.Windows;

namespace Torlatro.Acplay.Client.Pages
{
    /// <summary>
    /// Welcome.xaml 的互動邏輯
    /// </summary>
    public partial class Welcome : InjectedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Welcome" /> class.
        /// </summary>
        public Welcome() {
            InitializeComponent();
        }

        #region Property

        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        #endregion

        #region Method

        private void Control_OnLoaded(object sender, RoutedEventArgs e) {
            FrameHelperManager.HomeFrame = NavigationHelper.FindFrame(null, this);

            if (m_bFinishLoad == false) {
                m_bFinishLoad = true;

                var argument = Environment.GetCommandLineArgs().ToList();
                // Drops the first entry, the program's own path, so only the user's arguments
                // reach LoadEvent.
                argument.RemoveAt(0);
                new LoadEvent(argument.ToArray()).Invoke(null);
            }

            if (m_bFinishInitialize == false) {
                m_bFinishInitialize = true;

                webTrace.Source =
                    new Uri(PageOfficialWebSite.GetPageSource(PageOfficialWebSite.HtmlLocation.TraceList) +
                            $"?version={System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}");
            }

            // DataContext must already be a WelcomeViewModel here; otherwise the cast yields null
            // and the call throws.
            if (m_bFinishBind == false) {
                m_bFinishBind = true;

                (DataContext as WelcomeViewModel).Initialize();
            }
        }

        #endregion

        private bool m_bFinishLoad;
        private bool m_bFinishBind;
        private bool m_bFinishInitialize;
    }
}
