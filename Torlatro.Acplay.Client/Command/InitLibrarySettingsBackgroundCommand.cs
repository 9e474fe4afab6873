/*
 * Copies the user's saved Bilibili access token and Acfun username and password from user settings
 * into the client library's current configuration. CanExecute returns true unconditionally, so
 * nothing gates the copy.
 */
using Zensatec.ClientModel;
using Zensatec.Configuration;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary;

namespace Torlatro.Acplay.Client.Command
{
    public class InitLibrarySettingsBackgroundCommand:IBackgroundCommand
    {
        public async Task Execute(object parameter)
        {
            ClientConfiguration.Current.BilibiliAccessToken = GlobalConfig.User.Config.BiliBiliAccessToken;
            ClientConfiguration.Current.AcfunUsername = GlobalConfig.User.Config.AcfunUsername;
            ClientConfiguration.Current.AcfunPassword = GlobalConfig.User.Config.AcfunPassword;
        }

        public async Task<bool> CanExecute(object parameter)
        {
            return true;
        }
    }
}
