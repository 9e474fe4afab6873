using System;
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
        private string UpdateUrl;
        
        [Inject]
        public IUpdateManager UpdateManager
        {
            get;set;
        }

        public async Task Execute(object parameter)
        {
            //DownloadUpdate
            string updateTemp = "update_temp"+System.IO.Path.DirectorySeparatorChar+"update.zip";
            if(!Directory.Exists("update_temp"))
            {
                Directory.CreateDirectory("update_temp");
            }
            if(File.Exists(updateTemp))
                File.Delete(updateTemp);
            if(!File.Exists("update_temp"+System.IO.Path.DirectorySeparatorChar+"updater.exe"))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(UpdateUrl);
                if (ClientConfiguration.Current.Proxy != null)
                {
                    request.Proxy = ClientConfiguration.Current.Proxy;
                }
                WebResponse response = await request.GetResponseAsync();
                using (Stream stream = response.GetResponseStream())
                {
                    using (FileStream fs = new FileStream(updateTemp, FileMode.Create))
                    {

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
                if (File.Exists(szZipName))
                    File.Delete(szZipName);
                File.Move(updateTemp, szZipName);
            }
            if (!Directory.Exists("updater"))
            {
                Directory.CreateDirectory("updater");
            }
            string[] arrFileList = Directory.GetFiles("update_temp");
            foreach (string file in arrFileList)
            {
                File.Copy(file, Path.Combine("updater", Path.GetFileName(file)), true);
            }
        }

        public async Task<bool> CanExecute(object parameter)
        {
            if (GlobalConfig.Connection.Config.EnableAutoUpdate == false) return false;
            Torlatro.Acplay.ClientLibrary.Service.Entity.UpdateChannel updateChannel = 
                Zensatec.Configuration.GlobalConfig.Connection.Config.UpdateChannel == 0 ? UpdateChannel.Stable : UpdateChannel.Beta;
            CheckUpdateResult result = await UpdateManager.CheckProductUpdate(Assembly.GetExecutingAssembly().GetName().Version, updateChannel);
            // A failed check gives null: nothing to download.
            if (result == null) return false;
            UpdateUrl = result.UpdatePackage;
            return (result.HasNewVersion && !string.IsNullOrWhiteSpace(result.UpdatePackage));
        }
    }
}
