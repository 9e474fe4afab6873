/*
 * Drives plug-in updating for the client through the update service.
 * CheckAndDownloadProviderUpdate asks which installed plug-ins are outdated and stages the new
 * files under scratch/new in the application directory. InstallProviderUpdate then moves the
 * staged .dll files into the plugins folder. HasNonInstalledUpdate reports whether staged .dll
 * files are waiting. A failed product check is logged and returned as null, while failures in the
 * other service calls reach the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service;
using System.IO;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Injection;
using Torlatro.Log;
using Zensatec.ClientModel;
using System.Runtime.CompilerServices;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    class UpdateManager : GeneralInjected, IUpdateManager
    {
        /// <summary>
        /// Null until HasNonInstalledUpdate first runs; after that the stored answer is returned as
        /// is, even after InstallProviderUpdate has moved the staged files.
        /// </summary>
        private bool? cached;
        
            public async Task<bool> HasNonInstalledUpdate()
            {

                if (cached.HasValue)
                    return cached.Value;

                lock (this)
                {
                    // This is the same staging folder that DownloadProviderUpdate writes into.
                    var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch/" + Path.DirectorySeparatorChar + "new");
                    if (Directory.Exists(dir))
                    {
                        var stagedPlugins = Directory.GetFiles(dir, "*.dll");
                        // True when at least one plug-in (.dll) is staged; other file types are
                        // ignored.
                        cached = stagedPlugins.Any();
                    }
                    else
                    {
                        cached = false;
                    }
                    return cached.Value;
                }
            }

            public async Task<CheckUpdateResult> CheckProductUpdate(Version currentVersion, UpdateChannel channel)
            {
                try
                {
                    return await ServiceFactory.UpdateService.CheckProductUpdate(currentVersion, channel);
                }
                catch (Exception e)
                {
                    Logger.Warning(e);
                    // Null means the check failed, so callers must test for it before reading the
                    // result.
                    return null;
                }
            }

            public async Task<int> CheckAndDownloadProviderUpdate()
            {
                var needUpdate = await ServiceFactory.UpdateService.CheckProviderUpdate();
                // The count is the number of files written, which is 0 when nothing is outdated.
                var count = await ServiceFactory.UpdateService.DownloadProviderUpdate(needUpdate);
                return count;
            }


            public async Task<int> InstallProviderUpdate()
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scratch/" + Path.DirectorySeparatorChar + "new");
                if (!Directory.Exists(dir))
                    return 0;

                var destDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
                Directory.CreateDirectory(destDir);
                var stagedPlugins = Directory.GetFiles(dir, "*.dll");

                int count = 0;
                foreach (var file in stagedPlugins)
                {
                    try
                    {
                        string dest = Path.Combine(destDir, Path.GetFileName(file));
                        // File.Move throws when the destination exists, so the installed copy is
                        // deleted first.
                        if(File.Exists(dest))
                        {
                            File.Delete(dest);
                        }
                        File.Move(file, dest);
                        count++;
                    }
                    catch(Exception e)
                    {
                        Logger.Warning(e);
                        Logger.Info("Ignoring " + file);
                    }
                }
                return count;
            }

            public async Task<UrlAnnouncement[]> GetAnnouncements()
            {
                var response = await ServiceFactory.UpdateService.GetAnnouncement();
                return response.UrlAnnouncements;
            }
        
    }
}
