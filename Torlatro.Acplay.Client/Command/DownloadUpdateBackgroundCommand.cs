/*
 * Downloads the product update package into update_temp, stages it in updater/, and later launches
 * the Updater on that package. CanExecute must run first: it skips the check when auto-update is
 * off, asks the update manager about the running assembly's version on the configured channel, and
 * stores the package address that Execute downloads from. Execute then copies every file in
 * update_temp into updater/, where StartUpdater looks for update.zip before starting its Updater
 * copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Reflection;
using Torlatro.Acplay.Client;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Injection;
using Zensatec.ClientModel;
using Zensatec.Configuration;
using System.Threading.Tasks;

namespace Torlatro.Acplay.Client.Command
{
    public class DownloadUpdateBackgroundCommand : GeneralInjected, IBackgroundCommand
    {
        /// <summary>
        /// Set by CanExecute whenever the check returns a result, and null until then.
        /// </summary>
        private string UpdateUrl;
        
        [Inject]
        public IUpdateManager UpdateManager
        {
            get;set;
        }

        public async Task Execute(object parameter)
        {
            //DownloadUpdate
            string updateTempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update_temp");
            string updateTemp = updateTempFolder+System.IO.Path.DirectorySeparatorChar+"update.tmp";
            if(!Directory.Exists(updateTempFolder))
            {
                Directory.CreateDirectory(updateTempFolder);
            }
            if(File.Exists(updateTemp))
                File.Delete(updateTemp);
            // When update_temp already holds updater.exe the download is skipped, but the files
            // already there are still copied below.
            if(!File.Exists(updateTempFolder+System.IO.Path.DirectorySeparatorChar+"updater.exe"))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(UpdateUrl);
                if (ClientConfiguration.Current.Proxy != null)
                {
                    request.Proxy = ClientConfiguration.Current.Proxy;
                }
                using (WebResponse response = await request.GetResponseAsync())
                using (Stream stream = response.GetResponseStream())
                {
                    using (FileStream fs = new FileStream(updateTemp, FileMode.Create))
                    {

                        // Copies the response in 200 KB chunks until Read returns 0 at the end of
                        // the stream.
                        byte[] buf = new byte[204800];
                        int len = stream.Read(buf, 0, buf.Length);
                        while (len > 0)
                        {
                            fs.Write(buf, 0, len);
                            len = stream.Read(buf, 0, buf.Length);
                        }
                    }
                }
                String szZipName = Path.ChangeExtension(updateTemp, ".zip");
                // File.Move throws if the target exists, so an older update.zip is removed first;
                // the renamed file is the update.zip that StartUpdater expects after the copy
                // below.
                if (File.Exists(szZipName))
                    File.Delete(szZipName);
                File.Move(updateTemp, szZipName);
            }
            if (!Directory.Exists(UpdaterFolder))
            {
                Directory.CreateDirectory(UpdaterFolder);
            }
            // GetFiles is not recursive, so only top-level files of update_temp are copied,
            // overwriting same-named files in updater/.
            string[] arrFileList = Directory.GetFiles(updateTempFolder);
            foreach (string file in arrFileList)
            {
                File.Copy(file, Path.Combine(UpdaterFolder, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// The folder the package is left in for the Updater, in the program's folder.
        /// </summary>
        public static readonly string UpdaterFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater");

        /// <summary>
        /// Run when the player exits: a package left in updater/ is applied over the program's folder by the Updater,
        /// which is run from a copy in updater/ so that the package may replace the program's own Updater.
        /// </summary>
        public static void StartUpdater()
        {
            string package = Path.Combine(UpdaterFolder, "update.zip");
            if (!File.Exists(package))
                return;
            foreach (string file in new[] { "Updater.exe", "DotNetZip.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(UpdaterFolder, file), true);
            }
            // The program folder's trailing separator is trimmed, so C:\Game\ is passed as
            // "C:\Game"; otherwise a backslash before the closing quote would escape that quote.
            Process.Start(Path.Combine(UpdaterFolder, "Updater.exe"),
                "\"" + package + "\" \"" + AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + "\"");
        }

        public async Task<bool> CanExecute(object parameter)
        {
            if (GlobalConfig.Connection.Config.EnableAutoUpdate == false) return false;
            // Configured channel 0 selects Stable; any other value selects Beta.
            Torlatro.Acplay.ClientLibrary.Service.Entity.UpdateChannel updateChannel = 
                Zensatec.Configuration.GlobalConfig.Connection.Config.UpdateChannel == 0 ? UpdateChannel.Stable : UpdateChannel.Beta;
            CheckUpdateResult result = await UpdateManager.CheckProductUpdate(Assembly.GetExecutingAssembly().GetName().Version, updateChannel);
            // A failed check gives null: nothing to download.
            if (result == null) return false;
            // Stored even when there is no new version, so a later Execute uses the most recently
            // checked address.
            UpdateUrl = result.UpdatePackage;
            return (result.HasNewVersion && !string.IsNullOrWhiteSpace(result.UpdatePackage));
        }
    }
}
