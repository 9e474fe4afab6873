/*
 * Lists every comment provider, finds the one for a url, and expands a search result into its
 * sub-results.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Zensatec.Provider;

namespace Zensatec.ClientModel
{
    public interface IThirdPartyManager
    {
        ReadOnlyCollection<ICommentProvider> GetAllProviders();

        ICommentProvider GetProvider(string url);

        Task<List<SearchResult>> GetSubResults(SearchResult searchResult);
    }
}
