using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Cache;
using Zensatec.Cache.Entity;

namespace Zensatec.Cache.Accessor
{
    /// <summary>
    /// The comments of each episode of the online service.
    /// </summary>
    public interface ICommentCacheAccessor
    {
        /// <returns>an empty list when none are kept</returns>
        Task<List<CommentEntity>> FindCommentsOfEid(int eid);
        /// <summary>
        /// Keeps the episode's comments in place of those kept before.
        /// </summary>
        Task AddComments(int eid, List<CommentEntity> comments);
        Task ClearComments();
    }

    /// <summary>
    /// One file an episode; each call completes before it returns.
    /// </summary>
    public class CommentCacheAccessor : ICommentCacheAccessor
    {
        private readonly DirectoryCacheManager<EpisodeCommentsEntity> m_cache;

        public CommentCacheAccessor() : this(CacheFolder.Default)
        {
        }

        public CommentCacheAccessor(string cachePath)
        {
            m_cache = new DirectoryCacheManager<EpisodeCommentsEntity>(cachePath);
        }

        public Task<List<CommentEntity>> FindCommentsOfEid(int eid)
        {
            var kept = m_cache.QueryCache(eid.ToString(CultureInfo.InvariantCulture)).FirstOrDefault();
            return Task.FromResult(kept != null ? kept.Comments : new List<CommentEntity>());
        }

        public Task AddComments(int eid, List<CommentEntity> comments)
        {
            m_cache.AddCache(new EpisodeCommentsEntity { Key = eid.ToString(CultureInfo.InvariantCulture), Comments = comments });
            return Task.FromResult(0);
        }

        public Task ClearComments()
        {
            m_cache.RemoveAll();
            return Task.FromResult(0);
        }
    }
}
