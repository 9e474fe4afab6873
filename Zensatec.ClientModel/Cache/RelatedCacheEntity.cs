using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Cache;

namespace Zensatec.ClientModel.Cache
{
    /// <summary>
    /// A file's related comment sources as the older cache kept them, keyed by the file path.
    /// </summary>
    public class RelatedCacheEntity : CacheEntity
    {
        public RelatedItem[] RelatedItems { get; set; }
    }
}
