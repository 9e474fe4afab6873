/*
 * Page hosting the DownloadCenter element. Navigation callbacks pause its timer when the user is
 * leaving the page and resume it on arrival, so the timer runs only while this page is shown.
 */
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages
{
    /// <summary>
    /// Interaction logic for Downloading.xaml
    /// </summary>
    public partial class Downloading : UserControl, IContent
    {
        public Downloading()
        {
            InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // Resumes on every arrival, including the first navigation to the page.
            this.DownloadCenter.ResumeTimer();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Pauses as soon as navigation away begins. OnNavigatedFrom is left empty, so this is
            // the only place the timer is stopped.
            this.DownloadCenter.PauseTimer();
        }
    }
}
