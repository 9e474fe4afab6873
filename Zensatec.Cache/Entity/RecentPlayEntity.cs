using System;
using Torlatro.Cache;

namespace Zensatec.Cache.Entity
{
    /// <summary>
    /// Where the playing of a file last stopped, kept under the file's path.
    /// </summary>
    [Serializable]
    public class RecentPlayEntity : CacheEntity
    {
        public string FilePath;
        /// <summary>
        /// Seconds from the start.
        /// </summary>
        public float ExitTime;
        public DateTime LastPlayDateTime;
    }
}
