/*
 * Loads and saves a settings object of type T as XML in a file named after the type, inside the
 * given directory, and raises Loaded or Saved after each. Config loads the file under a lock the
 * first time it is read and returns the held instance after that. Load falls back to a new default
 * T only when reading fails and nothing is held yet. Save creates the directory if needed and
 * overwrites the file with the held instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Torlatro.Configuration
{
    public class ConfigurationManager<T> where T : ConfigurationBase, new()
    {
        /// <summary>
        /// Guards lazy loading in Config; Save locks m_saveLockObject instead.
        /// </summary>
        readonly object m_lockObject = new object();

        readonly object m_saveLockObject = new object();
        readonly String m_filename = "";

        T m_config;

        public event EventHandler<ConfigurationRefreshedEventArgs<T>> Saved;
        public event EventHandler<ConfigurationRefreshedEventArgs<T>> Loaded;

        public ConfigurationManager(string startupPath)
        {
            String prefix = typeof(T).Name;


             // Example: startupPath "C:\App" with T named AppSettings gives
             // "C:\App\AppSettings.xml".
             m_filename = Path.Combine(startupPath, prefix + ".xml");
        }

         public T Config
         {
             get
             {
                 lock (m_lockObject)
                 {
                     if (m_config == null)
                     {
                         // Load assigns m_config itself, so the return below sees either the
                         // loaded or the default instance.
                         Load();
                     }

                     return m_config;
                 }
             }

             private set
             {
                 m_config = value;
             }
         }

        public void Save()
        {
            if (!Directory.Exists(Path.GetDirectoryName(m_filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_filename));
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            lock (m_saveLockObject)
            {
                // FileMode.Create truncates an existing file, so earlier content is fully
                // replaced.
                using (FileStream fs = new FileStream(m_filename, FileMode.Create))
                {
                    serializer.Serialize(fs, m_config);
                }
            }

            // Handlers receive the same instance that was just written.
            if (Saved != null)
                Saved(this, new ConfigurationRefreshedEventArgs<T>(m_config));
        }

        public T Load()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (FileStream fs = new FileStream(m_filename, FileMode.Open))
                {
                    m_config = (T)serializer.Deserialize(fs);
                }
            }
            catch
            {
                // A missing or unreadable file keeps any config already held; a default T is
                // created only when none exists.
                if (m_config == null)
                    m_config = new T();
            }

            // Loaded fires even when reading failed and a default or earlier instance is returned.
            if (Loaded != null)
                Loaded(this, new ConfigurationRefreshedEventArgs<T>(m_config));

            return m_config;
        }
    }

    /// <summary>
    /// Passes the configuration instance that was just saved or loaded to event handlers.
    /// </summary>
    public class ConfigurationRefreshedEventArgs<T> : EventArgs where T : ConfigurationBase
    {

        public T RefreshedConfiguration;
        public ConfigurationRefreshedEventArgs(T newConfig)
        {
            this.RefreshedConfiguration = newConfig;
        }
    }
}
