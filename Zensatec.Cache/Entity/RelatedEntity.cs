using System;
using Torlatro.Cache;

namespace Zensatec.Cache.Entity
{
    /// <summary>
    /// A third-party comment source related to a video file, kept under the file's name.
    /// </summary>
    [Serializable]
    public class RelatedEntity : CacheEntity
    {
        public string FileName;
        public string Url;
        public double Shift;
    }
}
