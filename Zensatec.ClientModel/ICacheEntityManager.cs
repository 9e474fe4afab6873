using Torlatro.Cache;
using Zensatec.ClientModel.Cache;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// The stores kept under the program's Cache folder.
    /// </summary>
    public interface ICacheEntityManager
    {
        ICacheManager<MatchCacheEntity> MatchCacheManager { get; set; }

        ICacheManager<RelatedCacheEntity> RelatedCacheManager { get; set; }

        ICacheManager<ThirdPartyCommentCacheEntity> ThirdPartyCommentCacheManager { get; set; }
    }
}
