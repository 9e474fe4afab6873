/*
 * Lets the user sign in to, or clear stored credentials for, Bilibili, the Dandan account and
 * Acfun through five bound commands. Each clear command blanks or zeroes fields in
 * GlobalConfig.User.Config and calls Save to persist them. For Bilibili and Acfun it also blanks
 * the matching ClientConfiguration.Current fields, so the running client drops the credentials
 * too, and then it shows a confirmation dialog. The login commands open a modal window and leave
 * storing any result to that window.
 */
using System.Windows;
using System.Windows.Input;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Acplay.Client.AppWindow;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Injection.ModernUI;
using Zensatec.Configuration;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// Holds no state of its own; every command reads or writes the shared GlobalConfig.User and
    /// ClientConfiguration.Current objects.
    /// </summary>
    public class OAuthViewModel : InjectedNotifyPropertyChanged
    {
        public ICommand ClearBilibiliTokenCommand { get; set; }
        public ICommand ClearDandanTokenCommand { get; set; }
        public ICommand BilibiliAuthorizeCommand { get; set; }
        public ICommand LoginAcfunCommand { get; set; }
        public ICommand ClearAcfunLoginCommand { get; set; }

        public OAuthViewModel()
        {
            ClearBilibiliTokenCommand = new RelayCommand(a =>
                                                         {
                                                             // Both the saved user config and the live
                                                             // ClientConfiguration hold the token, so both are
                                                             // blanked.
                                                             GlobalConfig.User.Config.BiliBiliAccessToken = "";
                                                             GlobalConfig.User.Save();
                                                             ClientConfiguration.Current.BilibiliAccessToken = "";
                                                             ModernDialog.ShowMessage("Bilibili令牌已清除", "提示", MessageBoxButton.OK);
                                                         });
            ClearDandanTokenCommand = new RelayCommand(a =>
                                                       {
                                                           // The Dandan credentials are numeric, so they are
                                                           // reset to 0 rather than blanked, and no live
                                                           // ClientConfiguration copy is touched here.
                                                           GlobalConfig.User.Config.UserId = 0;
                                                           GlobalConfig.User.Config.Token = 0;
                                                           GlobalConfig.User.Save();
                                                           ModernDialog.ShowMessage("弹弹账户令牌已清除", "提示", MessageBoxButton.OK);
                                                       });
            BilibiliAuthorizeCommand = new RelayCommand(a =>
                                                        {
                                                            new BilibiliLoginWindow().ShowDialogEx();
                                                            // Runs after ShowDialogEx returns and reports
                                                            // success only when a non-blank token is in the user
                                                            // config; if none was stored, it shows nothing.
                                                            if (!string.IsNullOrWhiteSpace(GlobalConfig.User.Config.BiliBiliAccessToken))
                                                            {
                                                                ModernDialog.ShowMessage("已登录，访问令牌已保存", "Bilibili授权成功", MessageBoxButton.OK);
                                                            }
                                                        });
            LoginAcfunCommand = new RelayCommand(a =>
                                         {
                                             // Unlike the Bilibili command, no result check
                                             // follows, so any feedback is left to the login
                                             // window.
                                             new AcfunLoginWindow().ShowDialogEx();
                                         });
            ClearAcfunLoginCommand = new RelayCommand(a =>
                                                      {
                                                          // The stored Acfun username and password are blanked
                                                          // in both the saved config and the live client
                                                          // configuration.
                                                          GlobalConfig.User.Config.AcfunUsername = "";
                                                          GlobalConfig.User.Config.AcfunPassword = "";
                                                          GlobalConfig.User.Save();
                                                          ClientConfiguration.Current.AcfunUsername = "";
                                                          ClientConfiguration.Current.AcfunPassword = "";
                                                          ModernDialog.ShowMessage("A站账户已登出", "提示", MessageBoxButton.OK);
                                                      });
        }
    }
}
