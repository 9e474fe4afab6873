/*
 * Gets and posts a file's episode matches and related comment sources. Down-votes a related source
 * and searches by anime and episode name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Zensatec.ClientModel
{
    public interface IMatchManager
    {
        /// <summary>
        /// All three flags have defaults: cache and service on, force off.
        /// </summary>
        Task<List<MatchResult>> GetMatches(FileInformation fileInfo, bool useCache = true, bool useService = true, bool force = false);

        Task<bool> PostMatch(MatchResult match, FileInformation fileInfo);

        Task<List<RelatedItem>> GetRelateds(FileInformation fileInfo, bool readCache = true);

        /// <summary>
        /// Shift defaults to 0.
        /// </summary>
        Task<bool> PostRelated(string filePath, string provider, string url, float shift = 0);

        Task<bool> DownVoteRelated(string episodeId, string url);

        Task<List<MatchResult>> SearchMatches(SearchType type, string animeName, string episodeName);

        Task<SearchResponse> SearchAll(string animeName, string episodeName);
    }
}
