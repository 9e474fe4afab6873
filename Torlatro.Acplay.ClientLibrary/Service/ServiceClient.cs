using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torlatro.Acplay.ClientLibrary.Tool;

namespace Torlatro.Acplay.ClientLibrary.Service
{
    /// <summary>
    /// Sends the services' requests to ClientConfiguration.Current.EndPoint, read anew for each request, through
    /// the HttpClientFactory and so the proxy setting. Bodies and answers are JSON with the entities' property names.
    /// </summary>
    internal static class ServiceClient
    {
        /// <summary>
        /// The endpoint's address of <paramref name="path"/>, with the query made of name and value pairs.
        /// </summary>
        public static Uri GetUri(string path, params object[] query)
        {
            var builder = new StringBuilder(ClientConfiguration.Current.EndPoint.TrimEnd('/'));
            builder.Append('/').Append(path);
            for (int i = 0; i + 1 < query.Length; i += 2)
            {
                builder.Append(i == 0 ? '?' : '&').Append(query[i]).Append('=')
                    .Append(Uri.EscapeDataString(Convert.ToString(query[i + 1], CultureInfo.InvariantCulture) ?? ""));
            }
            return new Uri(builder.ToString());
        }

        public static Task<T> Get<T>(string path, params object[] query)
        {
            return Send<T>(new HttpRequestMessage(HttpMethod.Get, GetUri(path, query)));
        }

        public static Task<T> Post<T>(string path, object body)
        {
            return Send<T>(new HttpRequestMessage(HttpMethod.Post, GetUri(path))
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            });
        }

        public static Task<T> Delete<T>(string path, params object[] query)
        {
            return Send<T>(new HttpRequestMessage(HttpMethod.Delete, GetUri(path, query)));
        }

        /// <summary>
        /// An answer other than 2xx throws HttpRequestException with the text the service gave.
        /// </summary>
        private static async Task<T> Send<T>(HttpRequestMessage request)
        {
            using (var client = HttpClientFactory.Default.GetHttpClient())
            using (var response = await client.SendAsync(request))
            {
                var text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(string.Format("{0} {1}: {2}", (int)response.StatusCode, response.ReasonPhrase, text));
                }
                return JsonConvert.DeserializeObject<T>(text);
            }
        }
    }
}
