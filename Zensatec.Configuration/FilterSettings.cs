using System;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    [Serializable]
    public class FilterSettings : ConfigurationBase
    {
        public FilterItem[] CustomFilter = new FilterItem[0];
        public FilterItem[] OfficialFilter = new FilterItem[0];
        /// <summary>
        /// When the official list was last downloaded, "yyyy-MM-dd"; read with DateTime.Parse.
        /// </summary>
        public string LastDownload = "2000-01-01";
        /// <summary>
        /// Days between downloads of the official list.
        /// </summary>
        public int DownloadFilterLoopDays = 7;
        public bool DisableOfficialFilter;
    }
}
