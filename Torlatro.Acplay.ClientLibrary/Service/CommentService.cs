using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;

namespace Torlatro.Acplay.ClientLibrary.Service
{
    public interface ICommentService
    {
        /// <summary>
        /// The comments of an episode (or a TV channel) whose ID is above <paramref name="from"/>.
        /// </summary>
        Task<List<DmItem>> GetComments(string episodeId, long from);

        /// <summary>
        /// The comment as the service keeps it, or null when it was not taken.
        /// </summary>
        Task<DmItem> SendComment(MatchResult match, DmItem item, int userId, int token);
    }

    internal class CommentService : ICommentService
    {
        public Task<List<DmItem>> GetComments(string episodeId, long from)
        {
            return ServiceClient.Get<List<DmItem>>("comment", "episodeId", episodeId, "from", from);
        }

        public Task<DmItem> SendComment(MatchResult match, DmItem item, int userId, int token)
        {
            return ServiceClient.Post<DmItem>("comment", new { Match = match, Comment = item, UserId = userId, Token = token });
        }
    }
}
