using System;
using Torlatro.Cache;

namespace Zensatec.Cache.Entity
{
    /// <summary>
    /// One entry of the play list; its Key is the file's full path.
    /// </summary>
    [Serializable]
    public class PlayListEntity : CacheEntity
    {
    }
}
