using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    [Serializable]
    public class ConnectionSettings : ConfigurationBase
    {
        public bool EnableMatchService = true;
        public bool UseProxy;
        public string ProxyServer = "";
        /// <summary>
        /// Kept as text, as the settings page edits it; read with int.Parse.
        /// </summary>
        public string ProxyPort = "";
        /// <summary>
        /// Below this many comments from the service, related third-party sources are loaded too.
        /// </summary>
        public int AcplayCommentThresholdCount = 500;
        public bool PreferCache;
        public bool EnableAutoUpdate = true;
        /// <summary>
        /// 0 is the stable channel, any other value the beta channel.
        /// </summary>
        public int UpdateChannel;
        /// <summary>
        /// The online comment service's address.
        /// </summary>
        public string EndPoint = "http://localhost:8080/";
        /// <summary>
        /// Read with DateTime.Parse, so it must always hold a date.
        /// </summary>
        public string LastEpTask = "2000-01-01";
        /// <summary>
        /// Seconds to wait for a stream to buffer.
        /// </summary>
        public int BufferWaitingTime = 10;
    }
}
