/*
 * Hosts a browser that signs the user in through an external platform and picks the resulting
 * account out of the returned page. Window_Loaded navigates to the URL the injected UserManager
 * gives for the chosen OAuthType, so UserManager must be set before the window loads. Each
 * navigation shows the progress bar and the target address; each finished load hides the bar and
 * scans the page markup. Only a page carrying both a user id and a token stores them in
 * GlobalConfig.User.Config and ends the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Torlatro.Injection.ModernUI;
using Zensatec.Configuration;
using Torlatro.Injection;
using Zensatec.ClientModel;
using System.Text.RegularExpressions;

namespace Torlatro.Acplay.Client.Pages.User
{
    /// <summary>
    /// LoginOAuth.xaml 的交互逻辑
    /// </summary>
    public partial class LoginOAuth : InjectedWindow
    {
        private readonly OAuthType userType;
        [Inject]
        public IUserManager UserManager { get; set; }
        /// <summary>
        /// 初始化LoginOAuth
        /// </summary>
        /// <param name="userType">指定用户平台</param>
        public LoginOAuth(OAuthType userType)
        {
            this.userType = userType;
            this.InitializeComponent();
        }

        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            this.progressBar.Visibility = Visibility.Hidden;
            dynamic dom = this.browser.Document;
            string document;
            try
            {
                dom.close();
                dynamic documentElement = dom.documentElement;
                document = documentElement.document;
            }
            catch
            {
                document = dom.documentElement.document;
            }
            // The user id field must come before the token field; (.|\n)* lets the gap span lines
            // and, being greedy, takes the last token after it. For example, value='42' followed
            // later by value='7' yields user 42 and token 7. Both values must be all digits.
            var match = Regex.Match(document, @"name='acplay_userId' value='(?<acplay_userId>\d+)'(.|\n)*name='acplay_token' value='(?<acplay_token>\d+)'", RegexOptions.IgnoreCase);
            // A user id or token out of int range, for example an 11-digit token, cannot be stored,
            // so that page does not complete sign-in and the dialog stays open.
            if(match.Success && int.TryParse(match.Groups["acplay_userId"].Value, out int userId) && int.TryParse(match.Groups["acplay_token"].Value, out int token))
            {
                GlobalConfig.User.Config.UserId = userId;
                GlobalConfig.User.Config.Token = token;
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.browser.Navigate(UserManager.GetAuthenticationUrl(userType));
        }

        private void browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            this.progressBar.Visibility = Visibility.Visible;
            this.txtUrl.Text = e.Uri.ToString();

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
