using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Provider;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Acplay.ClientLibrary.Tool;

namespace Torlatro.Acplay.ClientLibrary.Service
{
    public interface IUpdateService
    {
        Task<CheckUpdateResult> CheckProductUpdate(Version currentVersion, UpdateChannel channel);

        /// <summary>
        /// The plug-in files that are newer than the installed plug-ins.
        /// </summary>
        Task<ProviderUpdateInfo[]> CheckProviderUpdate();

        /// <summary>
        /// Downloads the files into the staging folder (scratch/new), from where they are installed into plugins;
        /// gives how many were downloaded.
        /// </summary>
        Task<int> DownloadProviderUpdate(ProviderUpdateInfo[] needUpdate);

        Task<AnnouncementResponse> GetAnnouncement();
    }

    internal class UpdateService : IUpdateService
    {
        public Task<CheckUpdateResult> CheckProductUpdate(Version currentVersion, UpdateChannel channel)
        {
            return ServiceClient.Get<CheckUpdateResult>("update", "version", currentVersion, "channel", channel);
        }

        public Task<ProviderUpdateInfo[]> CheckProviderUpdate()
        {
            var installed = CommentProviderFactory.GetAllProviders()
                .Select(p => new { FileName = Path.GetFileName(p.GetType().Assembly.Location), p.Version });
            return ServiceClient.Post<ProviderUpdateInfo[]>("update/providers", installed);
        }

        public async Task<int> DownloadProviderUpdate(ProviderUpdateInfo[] needUpdate)
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch/" + Path.DirectorySeparatorChar + "new");
            Directory.CreateDirectory(dir);
            int count = 0;
            foreach (var update in needUpdate)
            {
                using (var client = HttpClientFactory.Default.GetHttpClient())
                {
                    File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(update.FileName)), await client.GetByteArrayAsync(update.Url));
                }
                count++;
            }
            return count;
        }

        public Task<AnnouncementResponse> GetAnnouncement()
        {
            return ServiceClient.Get<AnnouncementResponse>("announcement");
        }
    }

    public interface IFilterService
    {
        /// <summary>
        /// The official filter list.
        /// </summary>
        Task<List<FilterItem>> GetFilterItems();
    }

    internal class FilterService : IFilterService
    {
        public Task<List<FilterItem>> GetFilterItems()
        {
            return ServiceClient.Get<List<FilterItem>>("filter");
        }
    }

    public interface IEpTaskService
    {
        /// <summary>
        /// The episode task the service hands out today.
        /// </summary>
        Task<EpTaskRequest> GetTaskRequest();

        /// <summary>
        /// Sends the task back to be done; false when the service did not take it.
        /// </summary>
        Task<bool> ProcessTask(EpTaskRequest request);
    }

    internal class EpTaskService : IEpTaskService
    {
        public Task<EpTaskRequest> GetTaskRequest()
        {
            return ServiceClient.Get<EpTaskRequest>("eptask");
        }

        public Task<bool> ProcessTask(EpTaskRequest request)
        {
            return ServiceClient.Post<bool>("eptask", request);
        }
    }
}
