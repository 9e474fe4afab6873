using System.Net.Http;

namespace Zensatec.Provider
{
    /// <summary>
    /// Hands a provider a new HttpClient for each call, set up as the host's connection settings say.
    /// </summary>
    public interface IHttpClientFactory
    {
        HttpClient GetHttpClient();
    }
}
