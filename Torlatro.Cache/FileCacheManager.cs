/*
 * Keeps all entities of one type in a single XML file, named after the type under the startup
 * path, loaded into memory once by the constructor. Queries and enumeration only read the
 * in-memory list; each add or remove changes the list and then rewrites the whole file. Keys are
 * compared case-insensitively using the current culture. When key uniqueness is enabled, an add
 * first removes every entity with the same key, so only the newest one remains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Torlatro.Cache
{
    public class FileCacheManager<T> : ICacheManager<T> where T : CacheEntity, new()
    {
        private readonly bool m_isKeyUnique;
        private readonly string m_filename;
        /// <summary>
        /// Shared by every member; LoadCache always assigns it, so it is never null after
        /// construction.
        /// </summary>
        private CacheEntities<T> m_entities;

        /// <summary>
        /// The simply cache manager which will read all entities from one document and then query from memory.
        /// </summary>
        /// <param name="startupPath">The folder contains all configurations(Usually Startup)</param>
        /// <param name="isKeyUnique">If true, only keep the newest one if there are more than one entity matches the same key</param>
        public FileCacheManager(string startupPath, bool isKeyUnique = false)
        {
            m_filename = Path.Combine(startupPath, typeof(T).Name);
            m_isKeyUnique = isKeyUnique;
            // The file is read only here, so later changes made to it by anything else are not
            // seen.
            LoadCache();
        }

        private void LoadCache()
        {
            if (!File.Exists(m_filename))
            {
                m_entities = new CacheEntities<T>();
                return;
            }
            try
            {
                var serializer = new XmlSerializer(typeof(CacheEntities<T>));
                using (var fs = new FileStream(m_filename, FileMode.Open, FileAccess.Read))
                {
                    m_entities = (CacheEntities<T>)serializer.Deserialize(fs);
                }
            }
            catch
            {
                // A missing or unreadable file gives an empty cache, and the next persist
                // overwrites the file with that list.
                m_entities = new CacheEntities<T>();
            }
        }

        private void PersistCache()
        {
            if (m_entities == null)
                return;
            var folder = Path.GetDirectoryName(m_filename);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            var serializer = new XmlSerializer(typeof(CacheEntities<T>));
            // FileMode.Create truncates the file, so it always mirrors the full list; unlike the
            // directory store, write errors reach the caller.
            using (var fs = new FileStream(m_filename, FileMode.Create))
            {
                serializer.Serialize(fs, m_entities);
            }
        }

        public IEnumerable<T> CacheEntities
        {
            // This returns the live list, so adding or removing while a caller enumerates it makes
            // the List enumerator throw.
            get { return m_entities.Entities; }
        }

        public void AddCache(T newItem)
        {
            if(string.IsNullOrWhiteSpace(newItem.Key))
                return;
            if (m_isKeyUnique)
            {
                // For example, adding "Home" when "home" already exists removes the old entry,
                // leaving one entry.
                m_entities.Entities.RemoveAll(e=>e.Key.Equals(newItem.Key,StringComparison.CurrentCultureIgnoreCase));
            }
            m_entities.Entities.Add(newItem);
            PersistCache();
        }

        public void RemoveCache(T item)
        {
            // List.Remove uses the default equality of T, which is reference equality unless T
            // overrides Equals, and removes only the first match.
            m_entities.Entities.Remove(item);
            PersistCache();
        }

        public void RemoveCache(string key)
        {
            m_entities.Entities.RemoveAll(e => e.Key.Equals(key, StringComparison.CurrentCultureIgnoreCase));
            PersistCache();
        }

        public void RemoveAll()
        {
            try
            {
                // The list is cleared first, so memory is empty even if the file delete fails.
                m_entities.Entities.Clear();
                File.Delete(m_filename);
            }
            catch
            {      
            }
        }

        public T[] QueryCache(string key)
        {
            // When uniqueness is off, this can return several entities for one key.
            return m_entities.Entities.FindAll(e => e.Key.Equals(key, StringComparison.CurrentCultureIgnoreCase)).ToArray();
        }
    }
}
