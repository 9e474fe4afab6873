using System;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Cache;
using Zensatec.Cache.Entity;

namespace Zensatec.Cache.Accessor
{
    /// <summary>
    /// The episode each video file was matched to, found by the file's hash or name.
    /// </summary>
    public interface IMatchCacheAccessor
    {
        /// <returns>null when none is kept</returns>
        Task<MatchEntity> FindMatchByHash(string hash);
        /// <returns>null when none is kept</returns>
        Task<MatchEntity> FindMatchByName(string fileName);
        /// <summary>
        /// Keeps the match, replacing the one kept under the same file name.
        /// </summary>
        Task AddOrUpdate(MatchEntity entity);
        Task ClearAllMatch();
    }

    /// <summary>
    /// One file holds every match; each call completes before it returns.
    /// </summary>
    public class MatchCacheAccessor : IMatchCacheAccessor
    {
        private readonly object m_lock = new object();
        private readonly FileCacheManager<MatchEntity> m_cache;

        public MatchCacheAccessor() : this(CacheFolder.Default)
        {
        }

        public MatchCacheAccessor(string cachePath)
        {
            m_cache = new FileCacheManager<MatchEntity>(cachePath, true);
        }

        public Task<MatchEntity> FindMatchByHash(string hash)
        {
            if (string.IsNullOrEmpty(hash))
                return Task.FromResult<MatchEntity>(null);
            lock (m_lock)
            {
                return Task.FromResult(m_cache.CacheEntities.LastOrDefault(e => string.Equals(e.FileHash, hash, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public Task<MatchEntity> FindMatchByName(string fileName)
        {
            lock (m_lock)
            {
                return Task.FromResult(m_cache.QueryCache(fileName).FirstOrDefault());
            }
        }

        public Task AddOrUpdate(MatchEntity entity)
        {
            entity.Key = entity.FileName;
            lock (m_lock)
            {
                m_cache.AddCache(entity);
            }
            return Task.FromResult(0);
        }

        public Task ClearAllMatch()
        {
            lock (m_lock)
            {
                m_cache.RemoveAll();
            }
            return Task.FromResult(0);
        }
    }
}
