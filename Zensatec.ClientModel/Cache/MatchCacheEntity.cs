using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Cache;

namespace Zensatec.ClientModel.Cache
{
    /// <summary>
    /// A file's match as the older cache kept it, keyed by the file path.
    /// </summary>
    public class MatchCacheEntity : CacheEntity
    {
        public MatchResult Match { get; set; }
    }
}
