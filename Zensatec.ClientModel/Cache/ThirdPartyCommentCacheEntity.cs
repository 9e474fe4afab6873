using Torlatro.Cache;
using Torlatro.DmEngine;

namespace Zensatec.ClientModel.Cache
{
    /// <summary>
    /// The comments fetched from one third-party address, keyed by the provider's hash of it.
    /// </summary>
    public class ThirdPartyCommentCacheEntity : CacheEntity
    {
        public DmItem[] Comments { get; set; }
    }
}
