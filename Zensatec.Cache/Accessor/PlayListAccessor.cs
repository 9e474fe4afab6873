/*
 * Keeps the play list as PlayListEntity records in one FileCacheManager. Each record's Key is a
 * file path, and the list is read back as those keys in the store's order. Every call holds m_lock
 * for its whole use of the store, so reads, adds and removals made through one accessor do not
 * interleave. Results come back as already completed tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Cache;
using Zensatec.Cache.Entity;

namespace Zensatec.Cache.Accessor
{
    /// <summary>
    /// The play list kept across runs, in its order.
    /// </summary>
    public interface IPlayListAccessor
    {
        Task<IEnumerable<string>> ReadPlayList();
        Task AddToPlayList(string file);
        Task AddToPlayList(IEnumerable<string> files);
        /// <returns>the number of entries removed</returns>
        Task<int> RemoveFromPlayList(string file);
        Task ClearPlayList();
    }

    /// <summary>
    /// One file holds the list; each call completes before it returns.
    /// </summary>
    public class PlayListAccessor : IPlayListAccessor
    {
        private readonly object m_lock = new object();
        private readonly FileCacheManager<PlayListEntity> m_cache;

        public PlayListAccessor() : this(CacheFolder.Default)
        {
        }

        public PlayListAccessor(string cachePath)
        {
            m_cache = new FileCacheManager<PlayListEntity>(cachePath);
        }

        public Task<IEnumerable<string>> ReadPlayList()
        {
            lock (m_lock)
            {
                // ToList runs inside the lock, so the caller gets its own list and never
                // enumerates the store after the lock is let go.
                return Task.FromResult<IEnumerable<string>>(m_cache.CacheEntities.Select(e => e.Key).ToList());
            }
        }

        public Task AddToPlayList(string file)
        {
            return AddToPlayList(new[] { file });
        }

        public Task AddToPlayList(IEnumerable<string> files)
        {
            lock (m_lock)
            {
                // The whole batch is added under one lock, so no other call on this accessor lands
                // between its files. A lazy sequence is also evaluated inside the lock.
                foreach (var file in files)
                {
                    m_cache.AddCache(new PlayListEntity { Key = file });
                }
            }
            return Task.FromResult(0);
        }

        public Task<int> RemoveFromPlayList(string file)
        {
            lock (m_lock)
            {
                // The count is read before RemoveCache under the same lock, so no other call on
                // this accessor can change the entries under that key in between.
                var count = m_cache.QueryCache(file).Length;
                m_cache.RemoveCache(file);
                return Task.FromResult(count);
            }
        }

        public Task ClearPlayList()
        {
            lock (m_lock)
            {
                m_cache.RemoveAll();
            }
            return Task.FromResult(0);
        }
    }
}
