using System.Collections.Generic;
using System.Net;

namespace Torlatro.Acplay.ClientLibrary
{
    /// <summary>
    /// The library's settings for this process, set by the program from its saved settings.
    /// Whatever reads them reads them again on each request, so changes apply at once.
    /// </summary>
    public sealed class ClientConfiguration
    {
        private static readonly ClientConfiguration m_current = new ClientConfiguration();

        // The keys are all there from the start, so that a setting changed while a provider reads
        // the dictionary only replaces a value.
        private readonly Dictionary<string, string> m_providerConfiguration = new Dictionary<string, string>
        {
            { "BilibiliAccessToken", null },
            { "AcfunUsername", null },
            { "AcfunPassword", null }
        };

        public static ClientConfiguration Current
        {
            get { return m_current; }
        }

        /// <summary>
        /// The proxy for every request, or null for the system's.
        /// </summary>
        public IWebProxy Proxy { get; set; }

        /// <summary>
        /// The address of the online comment service.
        /// </summary>
        public string EndPoint { get; set; }

        /// <summary>
        /// Handed to the comment providers, with AcfunPassword, under the same names, in their
        /// Configuration.
        /// </summary>
        public string AcfunUsername
        {
            get { return m_providerConfiguration["AcfunUsername"]; }
            set { m_providerConfiguration["AcfunUsername"] = value; }
        }

        public string AcfunPassword
        {
            get { return m_providerConfiguration["AcfunPassword"]; }
            set { m_providerConfiguration["AcfunPassword"] = value; }
        }

        /// <summary>
        /// Also handed to the comment providers, under the same name, in their Configuration.
        /// </summary>
        public string BilibiliAccessToken
        {
            get { return m_providerConfiguration["BilibiliAccessToken"]; }
            set { m_providerConfiguration["BilibiliAccessToken"] = value; }
        }

        /// <summary>
        /// The one dictionary that every comment provider is given as its Configuration.
        /// </summary>
        internal Dictionary<string, string> ProviderConfiguration
        {
            get { return m_providerConfiguration; }
        }
    }
}
