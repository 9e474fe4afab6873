/*
 * Hosts an embedded browser for a web sign-in and captures the access key from the address it is
 * sent to after login. On load the browser is set silent. Each navigation is then checked for that
 * redirect, which saves the key and closes the window, or for an account-linking page whose
 * address goes to txtUrl.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Navigation;
using FirstFloor.ModernUI.Windows;
using Torlatro.Acplay.ClientLibrary;


namespace Torlatro.Acplay.Client.AppWindow
{
    /// <summary>
    /// BilibiliLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BilibiliLoginWindow
    {
        public BilibiliLoginWindow()
        {
            InitializeComponent();
        }

        private void BilibiliLoginWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reflection reads the WebBrowser control's private ActiveX object and sets its Silent
            // property, which suppresses script error dialogs; the step is skipped if the field or
            // object is missing.
            FieldInfo fi = browser.GetType().GetField("_axIWebBrowser2",
                BindingFlags.Instance | BindingFlags.NonPublic);
            object comWebBrowser = null;
            if (fi != null)
                comWebBrowser = fi.GetValue(browser);
            if (comWebBrowser != null)
                comWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, comWebBrowser, new object[] { true });
        }

        private void Browser_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri.ToString().StartsWith("https://passport.bilibili.com/ajax/miniLogin/redirect?", StringComparison.CurrentCultureIgnoreCase))
            {
                // The lookbehind takes the 32 hex characters after access_key=. With no match,
                // Value is empty, and that empty string is still stored and saved.
                ClientConfiguration.Current.BilibiliAccessToken =
                    Regex.Match(e.Uri.ToString(), @"(?<=access_key=)[0-9a-f]{32}", RegexOptions.IgnoreCase).Value;
                Zensatec.Configuration.GlobalConfig.User.Config.BiliBiliAccessToken =
                    ClientConfiguration.Current.BilibiliAccessToken;
                Zensatec.Configuration.GlobalConfig.User.Save();
                Close();
            }
            if (e.Uri.ToString().StartsWith("https://passport.bilibili.com/sns/connect/plus?", StringComparison.CurrentCultureIgnoreCase))
            {
                txtUrl.Text = e.Uri.ToString();
            }
        }
    }
}
