/*
 * Fetches the official filter through the injected filter manager when settings allow it and the
 * manager's day check passes.
 */
using System;
using Zensatec.ClientModel;
using Torlatro.Injection;
using System.Threading.Tasks;
using Zensatec.Configuration;
using Torlatro.Log;

namespace Torlatro.Acplay.Client.Command
{
    internal class OfficialFilterCommand: GeneralInjected, IBackgroundCommand
    {
        [Inject]
        public IFilterManager FilterManager { get; set; }
        public async Task Execute(object parameter)
        {
            await FilterManager.GetOfficialFilter(false);
        }

        public async Task<bool> CanExecute(object parameter)
        {
            // The disabled flag is checked first, so LoopDayReached is not called when the
            // official filter is off.
            return !GlobalConfig.Filter.Config.DisableOfficialFilter && FilterManager.LoopDayReached(DateTime.Now);
        }
    }
}
