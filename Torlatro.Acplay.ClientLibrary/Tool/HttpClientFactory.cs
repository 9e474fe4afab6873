using System.Net.Http;
using Zensatec.Provider;

namespace Torlatro.Acplay.ClientLibrary.Tool
{
    /// <summary>
    /// Makes a new HttpClient for each caller, going through ClientConfiguration.Current.Proxy
    /// when one is set.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private static readonly HttpClientFactory m_default = new HttpClientFactory();

        public static HttpClientFactory Default
        {
            get { return m_default; }
        }

        public HttpClient GetHttpClient()
        {
            return GetHttpClient(new HttpClientHandler());
        }

        /// <summary>
        /// A handler that has no proxy of its own gets the configured one; its cookies and other
        /// settings are kept.
        /// </summary>
        public HttpClient GetHttpClient(HttpMessageHandler handler)
        {
            var clientHandler = handler as HttpClientHandler;
            var proxy = ClientConfiguration.Current.Proxy;
            if (clientHandler != null && clientHandler.Proxy == null && proxy != null)
            {
                clientHandler.Proxy = proxy;
                clientHandler.UseProxy = true;
            }
            return new HttpClient(handler);
        }
    }
}
