/*
 * Hands recent-play calls to the injected accessor, with each file identified only by its
 * FilePath.
 */
using System;
using Zensatec.Cache.Accessor;
using Zensatec.Cache.Entity;
using Zensatec.ClientModel;
using Zensatec.ClientModel.Cache;
using Zensatec.Player;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Cache;
using Torlatro.Injection;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    class RecentPlayManager : GeneralInjected, IRecentPlayManager
    {
        #region Inject

        [Inject]
        public IRecentPlayAccessor RecentPlayAccessor { get; set; }
        #endregion

        public System.Threading.Tasks.Task<float> GetExitTimeOfFile(FileInformation file)
        {
            return RecentPlayAccessor.GetExitTimeOfFile(file.FilePath);
        }

        public System.Threading.Tasks.Task AddRecentPlay(FileInformation file, TimeSpan timeSpan)
        {
            // The exit position is stored as float seconds, so 1 min 30.5 s becomes 90.5. The
            // last-play time is stamped with local DateTime.Now.
            return RecentPlayAccessor.AddRecentPlay(new RecentPlayEntity() { FilePath = file.FilePath, ExitTime = (float)timeSpan.TotalSeconds, LastPlayDateTime = DateTime.Now });
        }

        public System.Threading.Tasks.Task RemoveRecentPlay(FileInformation file)
        {
            return RecentPlayAccessor.RemoveRecentPlay(file.FilePath);
        }
    }
}
