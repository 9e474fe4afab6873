using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Cache;
using Zensatec.Cache.Entity;

namespace Zensatec.Cache.Accessor
{
    /// <summary>
    /// The third-party comment sources related to each video file.
    /// </summary>
    public interface IRelatedCacheAccessor
    {
        Task<IEnumerable<RelatedEntity>> FindRelatedByFileName(string fileName);
        /// <summary>
        /// Keeps each source, replacing the one kept for the same file and URL.
        /// </summary>
        Task AddRelated(params RelatedEntity[] entities);
        /// <summary>
        /// Removes the source kept for the entity's file and URL.
        /// </summary>
        Task RemoveRelated(RelatedEntity entity);
        Task ClearAllRelated();
    }

    /// <summary>
    /// One file holds every source, several under each file name; each call completes before it returns.
    /// </summary>
    public class RelatedCacheAccessor : IRelatedCacheAccessor
    {
        private readonly object m_lock = new object();
        private readonly FileCacheManager<RelatedEntity> m_cache;

        public RelatedCacheAccessor() : this(CacheFolder.Default)
        {
        }

        public RelatedCacheAccessor(string cachePath)
        {
            m_cache = new FileCacheManager<RelatedEntity>(cachePath);
        }

        public Task<IEnumerable<RelatedEntity>> FindRelatedByFileName(string fileName)
        {
            lock (m_lock)
            {
                return Task.FromResult<IEnumerable<RelatedEntity>>(m_cache.QueryCache(fileName));
            }
        }

        public Task AddRelated(params RelatedEntity[] entities)
        {
            lock (m_lock)
            {
                foreach (var entity in entities)
                {
                    entity.Key = entity.FileName;
                    Remove(entity);
                    m_cache.AddCache(entity);
                }
            }
            return Task.FromResult(0);
        }

        public Task RemoveRelated(RelatedEntity entity)
        {
            lock (m_lock)
            {
                Remove(entity);
            }
            return Task.FromResult(0);
        }

        public Task ClearAllRelated()
        {
            lock (m_lock)
            {
                m_cache.RemoveAll();
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// The store removes records by reference, so the kept instances are looked up first.
        /// </summary>
        private void Remove(RelatedEntity entity)
        {
            foreach (var kept in m_cache.QueryCache(entity.FileName).Where(e => e.Url == entity.Url))
            {
                m_cache.RemoveCache(kept);
            }
        }
    }
}
