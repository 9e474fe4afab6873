/*
 * Declares the async update checks: an update not yet installed, a product update for a given
 * version and channel, provider updates downloaded then installed, and announcements.
 */
using System;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Zensatec.ClientModel
{
    public interface IUpdateManager
    {
        Task<bool> HasNonInstalledUpdate();

        Task<CheckUpdateResult> CheckProductUpdate(Version currentVersion, UpdateChannel channel = UpdateChannel.Stable);

        Task<int> CheckAndDownloadProviderUpdate();

        Task<int> InstallProviderUpdate();

        Task<UrlAnnouncement[]> GetAnnouncements();
    }
}
