/*
 * Sets up the shortcut-key settings page and its view model for four seek step lengths in
 * milliseconds. The page creates the view model in code and assigns it as its DataContext. The
 * view model keeps each step as a string for binding and normalizes every edit through
 * CheckChanged. After any edit, it writes all four values back to GlobalConfig.ShortcutKey.Config
 * and saves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Zensatec.Configuration;
using FirstFloor.ModernUI.Presentation;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// ShortcutKey.xaml 的交互逻辑
    /// </summary>
    public partial class ShortcutKey : UserControl
    {
        public ShortcutKey()
        {
            InitializeComponent();
            DataContext = new ShortcutKeyViewModel();
        }
    }
}

namespace Torlatro.Acplay.Client.Pages.Settings
{
    class ShortcutKeyViewModel : NotifyPropertyChanged
    {
        private string forward;
        private string largeForward;
        private string rewind;
        private string largeRewind;

        public ShortcutKeyViewModel()
        {
            // The fields are set directly, bypassing the setters, so loading the page does not
            // save the config.
            forward = GlobalConfig.ShortcutKey.Config.ForwardMilliseconds.ToString(CultureInfo.InvariantCulture);
            largeForward = GlobalConfig.ShortcutKey.Config.LargeForwardMilliseconds.ToString(CultureInfo.InvariantCulture);
            rewind = GlobalConfig.ShortcutKey.Config.RewindMilliseconds.ToString(CultureInfo.InvariantCulture);
            largeRewind = GlobalConfig.ShortcutKey.Config.LargeRewindMilliseconds.ToString(CultureInfo.InvariantCulture);
        }

        public string Forward
        {
            get { return forward; }
            set
            {
                forward = CheckChanged(value);
                OnPropertyChanged("Forward");
                SaveValues();
            }
        }

        public string LargeForward
        {
            get { return largeForward; }
            set
            {
                largeForward = CheckChanged(value);
                OnPropertyChanged("LargeForward");
                SaveValues();
            }
        }

        public string Rewind
        {
            get { return rewind; }
            set
            {
                rewind = CheckChanged(value);
                OnPropertyChanged("Rewind");
                SaveValues();
            }
        }

        public string LargeRewind
        {
            get { return largeRewind; }
            set
            {
                largeRewind = CheckChanged(value);
                OnPropertyChanged("LargeRewind");
                SaveValues();
            }
        }

        /// <summary>
        /// Returns the canonical integer text, or "1000" when the input is not a valid int. For
        /// example, "0500" becomes "500" and "-200" stays "-200", while "abc" and the overflowing
        /// "99999999999" both become "1000".
        /// </summary>
        private string CheckChanged(string text)
        {
            int result;
            if (int.TryParse(text, out result))
            {
                return result.ToString(CultureInfo.InvariantCulture);
            }
            return "1000";
        }

        /// <summary>
        /// Writes all four values, not just the edited one; each field holds text produced by
        /// formatting an int, either in the constructor or by CheckChanged, so each one parses.
        /// </summary>
        private void SaveValues()
        {
            GlobalConfig.ShortcutKey.Config.ForwardMilliseconds = int.Parse(forward);
            GlobalConfig.ShortcutKey.Config.LargeForwardMilliseconds = int.Parse(largeForward);
            GlobalConfig.ShortcutKey.Config.RewindMilliseconds = int.Parse(rewind);
            GlobalConfig.ShortcutKey.Config.LargeRewindMilliseconds = int.Parse(largeRewind);
            GlobalConfig.ShortcutKey.Save();
        }
    }
}
