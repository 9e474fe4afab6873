/*
 * Contract implemented by both the per-file and single-file stores, so callers can use either
 * through the same calls.
 */
using System.Collections.Generic;

namespace Torlatro.Cache
{
    public interface ICacheManager<T> where T : CacheEntity, new()
    {
        IEnumerable<T> CacheEntities { get; }
        void AddCache(T newItem);
        void RemoveCache(T item);
        void RemoveCache(string key);
        void RemoveAll();
        T[] QueryCache(string key);
    }
}
