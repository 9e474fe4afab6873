using System.Linq;
using System.Threading.Tasks;
using Torlatro.Cache;
using Zensatec.Cache.Entity;

namespace Zensatec.Cache.Accessor
{
    /// <summary>
    /// Where the playing of each file last stopped.
    /// </summary>
    public interface IRecentPlayAccessor
    {
        /// <returns>seconds from the start, 0 when none is kept</returns>
        Task<float> GetExitTimeOfFile(string filePath);
        /// <summary>
        /// Keeps the entity, replacing the one kept for the same file.
        /// </summary>
        Task AddRecentPlay(RecentPlayEntity entity);
        Task RemoveRecentPlay(string filePath);
    }

    /// <summary>
    /// One file holds every file's record; each call completes before it returns.
    /// </summary>
    public class RecentPlayAccessor : IRecentPlayAccessor
    {
        private readonly object m_lock = new object();
        private readonly FileCacheManager<RecentPlayEntity> m_cache;

        public RecentPlayAccessor() : this(CacheFolder.Default)
        {
        }

        public RecentPlayAccessor(string cachePath)
        {
            m_cache = new FileCacheManager<RecentPlayEntity>(cachePath, true);
        }

        public Task<float> GetExitTimeOfFile(string filePath)
        {
            lock (m_lock)
            {
                var kept = m_cache.QueryCache(filePath).FirstOrDefault();
                return Task.FromResult(kept != null ? kept.ExitTime : 0f);
            }
        }

        public Task AddRecentPlay(RecentPlayEntity entity)
        {
            entity.Key = entity.FilePath;
            lock (m_lock)
            {
                m_cache.AddCache(entity);
            }
            return Task.FromResult(0);
        }

        public Task RemoveRecentPlay(string filePath)
        {
            lock (m_lock)
            {
                m_cache.RemoveCache(filePath);
            }
            return Task.FromResult(0);
        }
    }
}
