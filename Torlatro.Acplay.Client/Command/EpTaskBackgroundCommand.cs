/*
 * Runs the distribution manager's EP task and logs its result, allowed only once a full day has
 * passed since the stored last run.
 */
using System;
using Zensatec.ClientModel;
using Torlatro.Injection;
using System.Threading.Tasks;
using Zensatec.Configuration;
using Torlatro.Log;

namespace Torlatro.Acplay.Client.Command
{
    public class EpTaskBackgroundCommand: GeneralInjected, IBackgroundCommand
    {
        [Inject]
        public IDistributionTaskManager DistributionTaskManager { get; set; }
        public async Task Execute(object parameter)
        {
            // Stamping and saving before awaiting means a run that fails still resets the one-day
            // wait.
            GlobalConfig.Connection.Config.LastEpTask = DateTime.Now.ToString("F");
            GlobalConfig.Connection.Save();
            var task = await DistributionTaskManager.ExecuteEpTask();
            Logger.Info("NewEpTask " + task);
        }

        public async Task<bool> CanExecute(object parameter)
        {
            return CanExecuteEpTask(DateTime.Now);
        }
        bool CanExecuteEpTask(DateTime now)
        {
            var lastDate = DateTime.Parse(GlobalConfig.Connection.Config.LastEpTask);
            // Whole days only: 23 hours elapsed gives 0 and blocks; 25 hours gives 1.
            if ((now - lastDate).Days < 1)
            {
                return false;
            }
            return true;
        }
    }
}
