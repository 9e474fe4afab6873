/*
 * Backs the connection settings page. The constructor copies the saved connection configuration
 * into fields. It turns the threshold count into invariant-culture text and the update channel
 * number into a stable-channel flag. Every property setter stores its value, raises a change
 * notification and calls SaveValues, which writes all fields back to the configuration and saves
 * it. Threshold and proxy port text is normalized through ConvertStringToInt. EndPoint is also
 * pushed to the client library's current configuration when it changes.
 */
using System.Globalization;
using System.Net;
using Torlatro.Acplay.ClientLibrary;
using Zensatec.Configuration;
using FirstFloor.ModernUI.Presentation;
using System.Net.Http;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    class ConnectionViewModel : NotifyPropertyChanged
    {
        public ConnectionViewModel()
        {
            _EnableMatchService = GlobalConfig.Connection.Config.EnableMatchService;
            _UseProxy = GlobalConfig.Connection.Config.UseProxy;
            _ProxyServer = GlobalConfig.Connection.Config.ProxyServer;
            _ProxyPort = GlobalConfig.Connection.Config.ProxyPort;
            _CommentThreshold = GlobalConfig.Connection.Config.AcplayCommentThresholdCount.ToString(CultureInfo.InvariantCulture);
            _PreferCache = GlobalConfig.Connection.Config.PreferCache;
            _EnableAutoUpdate = GlobalConfig.Connection.Config.EnableAutoUpdate;
            // Only channel 0 counts as stable. Any other saved value reads as not stable, and
            // SaveValues writes it back as 1, so a saved 2 becomes 1 after any edit on this page.
            _UseStableChannel = GlobalConfig.Connection.Config.UpdateChannel == 0;
            _EndPoint = GlobalConfig.Connection.Config.EndPoint;
        }

        /// <summary>
        /// Returns the input reparsed as an int and formatted again, or an empty string if it is
        /// not a valid Int32. For example, " 42" gives "42", "007" gives "7", and "abc" or
        /// "99999999999" give "".
        /// </summary>
        private string ConvertStringToInt(string input)
        {
            var result = 0;
            if (!int.TryParse(input, out result))
                return "";
            return result.ToString();
        }

        private bool _EnableMatchService;
        private string _CommentThreshold;
        private bool _PreferCache;

        private bool _UseProxy;
        private string _ProxyServer;
        private string _ProxyPort;

        private bool _EnableAutoUpdate;
        private bool _UseStableChannel;

        private string _EndPoint;

        public bool EnableMatchService
        {
            get
            {
                return this._EnableMatchService;
            }
            set
            {
                this._EnableMatchService = value;
                OnPropertyChanged("EnableMatchService");               
                SaveValues();
            }
        }
        public string CommentThreshold
        {
            get
            {
                return this._CommentThreshold;
            }
            set
            {
                // Text that is not a number is stored as an empty string, and SaveValues then
                // keeps the saved threshold.
                this._CommentThreshold = ConvertStringToInt(value);
                OnPropertyChanged("CommentThreshold");             
                SaveValues();
            }
        }
        public bool PreferCache
        {
            get
            {
                return this._PreferCache;
            }
            set
            {
                this._PreferCache = value;
                OnPropertyChanged("PreferCache");
                SaveValues();
            }
        }

        #region proxy
        public bool UseProxy
        {
            get
            {
                return this._UseProxy;
            }
            set
            {
                this._UseProxy = value;
                OnPropertyChanged("UseProxy");               
                SaveValues();
            }
        }
        public string ProxyServer
        {
            get
            {
                return this._ProxyServer;
            }
            set
            {
                this._ProxyServer = value;
                OnPropertyChanged("ProxyServer");              
                SaveValues();
            }
        }
        public string ProxyPort
        {
            get
            {
                return this._ProxyPort;
            }
            set
            {
                // Unlike the threshold, a cleared or non-numeric port is stored and saved as an
                // empty string instead of keeping the previous value.
                this._ProxyPort = ConvertStringToInt(value);
                OnPropertyChanged("ProxyPort");                
                SaveValues();
            }
        }
        #endregion

        /// <summary>
        /// This property is backed by the EnableAutoUpdate config value; the public name differs
        /// from the config field.
        /// </summary>
        public bool EnableAutoDownloadUpdate
        {
            get
            {
                return _EnableAutoUpdate;
            }
            set
            {
                _EnableAutoUpdate = value;
                OnPropertyChanged("EnableAutoDownloadUpdate");
                SaveValues();
            }
        }
        public bool UseStableChannel
        {
            get
            {
                return this._UseStableChannel;
            }
            set
            {
                _UseStableChannel = value;
                OnPropertyChanged("UseStableChannel");
                SaveValues();
            }
        }
        /// <summary>
        /// EndPoint of the server which this client connects
        /// </summary>
        public string EndPoint
        {
            get
            {
                return this._EndPoint;
            }
            set
            {
                _EndPoint = value;
                OnPropertyChanged("EndPoint");
                // The current client configuration is updated before the save, so both the running
                // client settings and the stored file get the new endpoint.
                ClientConfiguration.Current.EndPoint = _EndPoint;
                SaveValues();
            }
        }

        /// <summary>
        /// Every field is written, not just the one that changed, so after any edit the config
        /// matches the whole view model. The threshold is the only value that can be skipped.
        /// </summary>
        private void SaveValues()
        {
            GlobalConfig.Connection.Config.EnableMatchService = _EnableMatchService;
            GlobalConfig.Connection.Config.UseProxy = _UseProxy;
            GlobalConfig.Connection.Config.ProxyServer = _ProxyServer;
            GlobalConfig.Connection.Config.ProxyPort = _ProxyPort;
            // An empty CommentThreshold (the box cleared) leaves the saved count as it is.
            int threshold;
            if (int.TryParse(_CommentThreshold, out threshold))
                GlobalConfig.Connection.Config.AcplayCommentThresholdCount = threshold;
            GlobalConfig.Connection.Config.PreferCache = _PreferCache;
            GlobalConfig.Connection.Config.EnableAutoUpdate = _EnableAutoUpdate;
            GlobalConfig.Connection.Config.UpdateChannel = _UseStableChannel ? 0 : 1;
            GlobalConfig.Connection.Config.EndPoint = _EndPoint;
            GlobalConfig.Connection.Save();
        }
    }
}
