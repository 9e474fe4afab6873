/*
 * A cache record that adds no members of its own to CacheEntity.
 */
using Torlatro.Cache;

namespace Zensatec.ClientModel.Cache
{
    public class CommentCacheEntity : CacheEntity
    {
    }
}
