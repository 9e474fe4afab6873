using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.DmEngine;

namespace Zensatec.Provider
{
    /// <summary>
    /// A source of comments from another site, exported by a plug-in through MEF. The host sets
    /// HttpClientFactory and Configuration before it calls any async member.
    /// </summary>
    public interface ICommentProvider
    {
        int Version { get; }

        string DisplayName { get; }

        IHttpClientFactory HttpClientFactory { get; set; }

        Dictionary<string, string> Configuration { get; set; }

        /// <summary>
        /// The cache key of a page or a local comment file.
        /// </summary>
        string GetHash(string url);

        /// <summary>
        /// Whether this provider reads the page or the local comment file.
        /// </summary>
        bool CheckUrl(string url);

        Task<SearchResult[]> Search(SearchConditions condition);

        Task<SearchResult[]> GetSubResults(SearchResult collectionResult);

        Task<List<DmItem>> GetComments(string searchResultUrl);

        Task<List<DmItem>> ParseInputString(string input);
    }
}
