/*
 * Installs the pending provider update, logs the integer result and, when it is positive, shows
 * the same localized notice as the download command. It is enabled exactly when the update manager
 * reports a non-installed update, the opposite of DownloadProviderUpdateCommand's condition.
 */
using System;
using System.Windows;
using Torlatro.Injection;
using Zensatec.ClientModel;
using System.Threading.Tasks;

namespace Torlatro.Acplay.Client.Command
{
    public class InstallProviderUpdateCommand : GeneralInjected, IBackgroundCommand
    {
        [Inject]
        public IUpdateManager UpdateManager { get; set; }

        public async Task Execute(object parameter)
        {
            Torlatro.Log.Logger.Info("Update Now!!!");
            int result = await UpdateManager.InstallProviderUpdate();
            Torlatro.Log.Logger.Info("Update result: " + result);
            if (result > 0)
            {
                MessageBox.Show(Local.Str.DialogMsgUpdateProvider + result + Local.Str.DialogMsgUpdateNotice,
                    Local.Str.DialogTitleTips, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public Task<bool> CanExecute(object parameter)
        {
            return UpdateManager.HasNonInstalledUpdate();
        }
    }
}
