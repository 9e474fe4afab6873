/*
 * Runs the update manager's provider check-and-download and logs the integer it returns. When that
 * integer is positive, it shows an information box with two localized strings around it. The
 * command is enabled only while the manager reports no non-installed update.
 */
using System;
using System.Windows;
using Torlatro.Injection;
using Zensatec.ClientModel;
using System.Threading.Tasks;

namespace Torlatro.Acplay.Client.Command
{
    public class DownloadProviderUpdateCommand : GeneralInjected, IBackgroundCommand
    {
        [Inject]
        public IUpdateManager UpdateManager { get; set; }

        public async Task Execute(object parameter)
        {
            int result = await UpdateManager.CheckAndDownloadProviderUpdate();
            Torlatro.Log.Logger.Info("Update result: "+result);
            // A result of 2 shows the two localized parts with 2 between them; zero or less shows
            // nothing.
            if (result > 0)
            {
                MessageBox.Show(Local.Str.DialogMsgUpdateProvider + result + Local.Str.DialogMsgUpdateNotice, 
                    Local.Str.DialogTitleTips, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public async Task<bool> CanExecute(object parameter)
        {
            return !(await UpdateManager.HasNonInstalledUpdate());
        }
    }
}
