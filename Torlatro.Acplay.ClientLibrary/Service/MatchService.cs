/*
 * Client for matching videos to episodes and for related comment sources. Each method is one
 * ServiceClient call whose task is returned without awaiting, so an HTTP failure surfaces only
 * when the caller awaits. GET calls put their arguments in the query string; POST calls send an
 * anonymous object as JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.ClientLibrary.Service
{
    public interface IMatchService
    {
        /// <summary>
        /// The episodes the service matches the video to; with <paramref name="force"/> a file it knows as unmatched is matched again.
        /// </summary>
        Task<List<MatchResult>> Match(VideoInformation video, bool force);

        Task<bool> PostMatch(MatchResult match, VideoInformation video, int userId, int token);

        Task<List<RelatedItem>> GetRelateds(int episodeId);

        Task<bool> PostRelated(string episodeId, string provider, string url, float shift, bool downVote, int userId, int token);

        Task<List<MatchResult>> SearchMatch(SearchType type, string animeName, string episodeName);

        Task<SearchResponse> SearchAll(string animeName, string episodeName);
    }

    internal class MatchService : IMatchService
    {
        public Task<List<MatchResult>> Match(VideoInformation video, bool force)
        {
            // With force false the path is just "match", with no query.
            return ServiceClient.Post<List<MatchResult>>("match" + (force ? "?force=true" : ""), video);
        }

        public Task<bool> PostMatch(MatchResult match, VideoInformation video, int userId, int token)
        {
            // The confirmation body carries the chosen match, the video, the user id and the token
            // under the names Match, Video, UserId and Token.
            return ServiceClient.Post<bool>("match/confirm", new { Match = match, Video = video, UserId = userId, Token = token });
        }

        public Task<List<RelatedItem>> GetRelateds(int episodeId)
        {
            // The episode id goes in the query here, while PostRelated sends it as a string in the
            // body.
            return ServiceClient.Get<List<RelatedItem>>("related", "episodeId", episodeId);
        }

        public Task<bool> PostRelated(string episodeId, string provider, string url, float shift, bool downVote, int userId, int token)
        {
            return ServiceClient.Post<bool>("related", new { EpisodeId = episodeId, Provider = provider, Url = url, Shift = shift, DownVote = downVote, UserId = userId, Token = token });
        }

        public Task<List<MatchResult>> SearchMatch(SearchType type, string animeName, string episodeName)
        {
            // The enum goes into the query by name, such as type=OVA, because GetUri formats each
            // value with Convert.ToString.
            return ServiceClient.Get<List<MatchResult>>("search/episodes", "type", type, "anime", animeName, "episode", episodeName);
        }

        public Task<SearchResponse> SearchAll(string animeName, string episodeName)
        {
            return ServiceClient.Get<SearchResponse>("search", "anime", animeName, "episode", episodeName);
        }
    }
}
