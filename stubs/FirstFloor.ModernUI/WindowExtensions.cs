// Stand-in for Modern UI for WPF (not served here): its window helpers, doing their plain WPF job.
using System.Windows;

namespace FirstFloor.ModernUI
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Shows the window as a dialog owned by the application's main window, when that window is shown.
        /// </summary>
        public static bool? ShowDialogEx(this Window window)
        {
            Application application = Application.Current;
            if (application != null && application.Dispatcher == window.Dispatcher)
            {
                Window owner = application.MainWindow;
                if (owner != null && owner != window && owner.IsLoaded)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }

            return window.ShowDialog();
        }

        /// <summary>
        /// Brings the window to the front once it is shown.
        /// </summary>
        public static void SetAsTop(this Window window)
        {
            window.Loaded += (sender, e) => window.Activate();
        }
    }
}
