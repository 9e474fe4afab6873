/*
 * Shows a sign-in form whose credentials are posted to a remote login page, and on success saves
 * them and copies them into the running configuration. btnLogin_Click, also reached by pressing
 * Return in the password box, locks the form and awaits TryLogin. It then either saves and closes,
 * or shows the error and unlocks the form. TryLogin posts the form through a cookie-enabled client
 * and counts a marker string in the reply as success.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Torlatro.Acplay.ClientLibrary;

namespace Torlatro.Acplay.Client.AppWindow
{
    /// <summary>
    /// AcfunLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AcfunLoginWindow
    {
        public AcfunLoginWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async Task<bool> TryLogin(string userName, string password)
        {
            // Cookies are kept and gzip or deflate replies are decompressed, so the reply body can
            // be searched as plain text below.
            var handler = new HttpClientHandler() {CookieContainer = new System.Net.CookieContainer() , UseCookies = true, AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip};
            var client = Torlatro.Acplay.ClientLibrary.Tool.HttpClientFactory.Default.GetHttpClient(handler);
            try
            {
                var response = await client.PostAsync(new Uri("https://www.acfun.tv/login?returnUrl=https%3A%2F%2Fwww.acfun.tv%2F"),
                    new FormUrlEncodedContent(new[]
                    {
                        new System.Collections.Generic.KeyValuePair<string, string>("username", userName),
                        new System.Collections.Generic.KeyValuePair<string, string>("password", password),
                    }));
                var responseString = await response.Content.ReadAsStringAsync();
                // Success rests only on this marker text; the status code is not checked, so any
                // reply without the marker is a failed login.
                return responseString.Contains("login-success");
            }
            catch (HttpRequestException)
            {
                // A request that fails on the network counts as a failed login, so the window
                // shows its error and enables its controls again.
                return false;
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports a timed-out request as a cancelled task, so a timeout is also
                // a failed login.
                return false;
            }
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The inputs stay disabled for the whole await, and a disabled password box takes no
            // key input, so Return cannot start a second attempt while one is pending.
            this.btnLogin.IsEnabled = false;
            this.txtUsername.IsEnabled = false;
            this.txtPassword.IsEnabled = false;
            this.progress.Visibility = Visibility.Visible;
            this.errorTips.Visibility = Visibility.Hidden;
            if (await TryLogin(this.txtUsername.Text, this.txtPassword.Password))
            {
                // The credentials are saved to the user configuration first and then copied into
                // ClientConfiguration.Current, so the running session uses them at once.
                Zensatec.Configuration.GlobalConfig.User.Config.AcfunUsername = this.txtUsername.Text;
                Zensatec.Configuration.GlobalConfig.User.Config.AcfunPassword = this.txtPassword.Password;
                Zensatec.Configuration.GlobalConfig.User.Save();
                
                ClientConfiguration.Current.AcfunUsername = Zensatec.Configuration.GlobalConfig.User.Config.AcfunUsername;
                ClientConfiguration.Current.AcfunPassword = Zensatec.Configuration.GlobalConfig.User.Config.AcfunPassword;
                Close();
            }
            else
            {
                this.errorTips.Visibility = Visibility.Visible;
                this.btnLogin.IsEnabled = true;
                this.txtUsername.IsEnabled = true;
                this.txtPassword.IsEnabled = true;
            }
            // This runs on both outcomes, including after Close on success.
            this.progress.Visibility = Visibility.Collapsed;
        }

        private void PasswordBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnLogin_Click(sender, e);
            }
        }

        private void AcfunLoginWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Next returns 10000 to 39999, so the integer division gives only 1, 2 or 3; for
            // example 27345 / 10000 = 2 selects StarCraft.jpg, and every possible value has a
            // case.
            int r = new Random(Environment.TickCount).Next(10000, 40000) / 10000;

            switch (r)
            {
                case 1:
                    this.Background = new ImageBrush()
                    {
                        ImageSource = new BitmapImage(new Uri("Background/Interior.jpg", UriKind.Relative)),
                        Stretch = Stretch.UniformToFill
                    };
                    break;
                case 2:
                    this.Background = new ImageBrush()
                    {
                        ImageSource = new BitmapImage(new Uri("Background/StarCraft.jpg", UriKind.Relative)),
                        Stretch = Stretch.UniformToFill
                    };
                    break;
                case 3:
                    this.Background = new ImageBrush()
                    {
                        ImageSource = new BitmapImage(new Uri("Background/Undersea.jpg", UriKind.Relative)),
                        Stretch = Stretch.UniformToFill
                    };
                    break;
            }
            this.txtUsername.Focus();
        }
    }
}
