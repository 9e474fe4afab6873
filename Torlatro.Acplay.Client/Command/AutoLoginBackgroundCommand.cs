/*
 * Background command that asks the injected user manager to try a login when saved credentials
 * exist.
 */
using System;
using Zensatec.ClientModel;
using Torlatro.Injection;
using System.Threading.Tasks;
using Zensatec.Configuration;
using Torlatro.Log;

namespace Torlatro.Acplay.Client.Command
{
    public class AutoLoginBackgroundCommand: GeneralInjected, IBackgroundCommand
    {
        [Inject]
        public IUserManager UserManager { get; set; }
        public async Task Execute(object parameter)
        {
            await UserManager.TryLogin();
        }

        public async Task<bool> CanExecute(object parameter)
        {
            // A non-zero user id or token alone suffices; both zero skips the login.
            return GlobalConfig.User.Config.UserId != 0 || GlobalConfig.User.Config.Token != 0;
        }
    }
}
