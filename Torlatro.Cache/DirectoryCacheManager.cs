/*
 * Stores each entity as its own XML file, named by its Key, inside a folder named after the entity
 * type under the startup path. Nothing is kept in memory: enumeration and queries read files from
 * disk on every call, and adding an existing key overwrites that file. Errors while reading,
 * writing or deleting are swallowed, so a failure shows up only as a missing or skipped entity.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Torlatro.Cache
{
    public class DirectoryCacheManager<T> : ICacheManager<T> where T : CacheEntity, new()
    {
        private readonly string m_typeFolder;

        /// <summary>
        /// The simply cache manager which will use one file per entity.
        /// </summary>
        /// <param name="startupPath">The folder contains all configurations(Usually Startup)</param>
        public DirectoryCacheManager(string startupPath)
        {
            // For example, startupPath "Startup" with an entity type named Bookmark gives the
            // folder "Startup\Bookmark".
            m_typeFolder = Path.Combine(startupPath, typeof (T).Name);
        }
        private readonly XmlSerializer m_serializer = new XmlSerializer(typeof(T));
        
        public IEnumerable<T> CacheEntities
        {
            get
            {
                // An empty sequence results when nothing was saved yet or RemoveAll deleted the
                // folder.
                if (!Directory.Exists(m_typeFolder))
                    yield break;
                var allfiles = Directory.EnumerateFiles(m_typeFolder);
                foreach (var file in allfiles)
                {
                    T entity;
                    // The yield stays outside the try because C# forbids yield return inside a try
                    // block that has a catch; unreadable files are skipped rather than ending the
                    // enumeration.
                    try
                    {
                        entity = Deserialize(file);
                    }
                    catch
                    {
                        continue;
                    }
                    yield return entity;
                }
            }
        }

        public void AddCache(T entity)
        {
            // Blank keys are ignored because the key becomes the file name.
            if(string.IsNullOrWhiteSpace(entity.Key))
                return;
            var path = Path.Combine(m_typeFolder, entity.Key);
            try
            {
                Serialize(path, entity);
            }
            catch 
            {
            }
        }

        public void RemoveCache(T item)
        {
            RemoveCache(item.Key);
        }

        public void RemoveCache(string key)
        {
            var path = Path.Combine(m_typeFolder, key);
            if(!File.Exists(path))
                return;
            try
            {
                File.Delete(path);
            }
            catch
            {
            }
        }

        public void RemoveAll()
        {
            try
            {
                // The recursive delete removes the folder and every entity file; a missing folder
                // throws, and the exception is ignored.
                Directory.Delete(m_typeFolder, true);
            }
            catch
            {
            }
        }

        public T[] QueryCache(string key)
        {
            var path = Path.Combine(m_typeFolder, key);
            // At most one element comes back, since each key maps to exactly one file; a missing
            // or unreadable file yields an empty array.
            if (File.Exists(path))
            {
                try
                {
                    return new[]{Deserialize(path)};
                }
                catch  {}
            }
            return new T[0];
        }

        private T Deserialize(string path)
        {
            using (var fs = new FileStream(path,FileMode.Open,FileAccess.Read))
            {
                return (T)m_serializer.Deserialize(fs);
            }
        }

        private void Serialize(string path, T entity)
        {
            var folder = Path.GetDirectoryName(path);
            // The type folder is created lazily on the first write.
            if (folder!=null && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (var fs = new FileStream(path, FileMode.Create))
            {
                m_serializer.Serialize(fs, entity);
            }
        }
    }
}
