/*
 * Queues comments to be sent as SendCommentEntity records in one FileCacheManager. Each record is
 * keyed by its CID written as an invariant-culture number. Adding assigns the next CID, and
 * removal finds a record by formatting the CID the same way. Every call holds m_lock while it
 * touches the store.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Cache;
using Zensatec.Cache.Entity;

namespace Zensatec.Cache.Accessor
{
    /// <summary>
    /// The comments waiting to be sent to the online service.
    /// </summary>
    public interface ISendCommentCacheAccessor
    {
        /// <summary>
        /// Queues the comment under a new CID.
        /// </summary>
        /// <returns>the CID, 1 or more</returns>
        Task<int> AddSendComment(SendCommentEntity entity);
        Task RemoveSendCommentCache(int cid);
        Task<List<SendCommentEntity>> GetAllSendCommentCache();
        Task<bool> HasAnyCache();
    }

    /// <summary>
    /// One file holds the queue; each call completes before it returns.
    /// </summary>
    public class SendCommentCacheAccessor : ISendCommentCacheAccessor
    {
        private readonly object m_lock = new object();
        private readonly FileCacheManager<SendCommentEntity> m_cache;

        public SendCommentCacheAccessor() : this(CacheFolder.Default)
        {
        }

        public SendCommentCacheAccessor(string cachePath)
        {
            m_cache = new FileCacheManager<SendCommentEntity>(cachePath, true);
        }

        public Task<int> AddSendComment(SendCommentEntity entity)
        {
            lock (m_lock)
            {
                // The new CID is one more than the highest kept, or 1 when the queue is empty.
                // With CIDs 2 and 5 kept the next is 6; once 5 is removed the next is 3, so a CID
                // can be handed out again. Reading the highest and adding share the lock, so two
                // adds on this accessor never get the same CID. The caller's entity itself
                // receives the CID and Key.
                entity.CID = m_cache.CacheEntities.Select(e => e.CID).DefaultIfEmpty(0).Max() + 1;
                entity.Key = entity.CID.ToString(CultureInfo.InvariantCulture);
                m_cache.AddCache(entity);
                return Task.FromResult(entity.CID);
            }
        }

        public Task RemoveSendCommentCache(int cid)
        {
            lock (m_lock)
            {
                m_cache.RemoveCache(cid.ToString(CultureInfo.InvariantCulture));
            }
            return Task.FromResult(0);
        }

        public Task<List<SendCommentEntity>> GetAllSendCommentCache()
        {
            lock (m_lock)
            {
                return Task.FromResult(m_cache.CacheEntities.ToList());
            }
        }

        public Task<bool> HasAnyCache()
        {
            lock (m_lock)
            {
                return Task.FromResult(m_cache.CacheEntities.Any());
            }
        }
    }
}
