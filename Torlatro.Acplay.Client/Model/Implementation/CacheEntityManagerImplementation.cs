/*
 * Builds the four cache managers the client uses, all rooted at one "Cache" folder under the
 * application's base directory. Comment and third-party comment entities get directory-based
 * managers, while match and related entities get file-based managers constructed with an extra
 * true flag. The properties have setters, so any manager can be replaced after construction.
 */
using System;
using Torlatro.Cache;
using Zensatec.ClientModel;
using Zensatec.ClientModel.Cache;
using System.IO;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    class CacheEntityManagerImplementation : ICacheEntityManager
    {
        /// <summary>
        /// Resolved once when the type initializes, so every instance shares this folder whatever
        /// the process's current working directory is.
        /// </summary>
        static readonly string CachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache");
        public CacheEntityManagerImplementation()
        {
            CommentCacheManager = new DirectoryCacheManager<CommentCacheEntity>(CachePath);
            MatchCacheManager = new FileCacheManager<MatchCacheEntity>(CachePath, true);
            RelatedCacheManager = new FileCacheManager<RelatedCacheEntity>(CachePath, true);
            ThirdPartyCommentCacheManager = new DirectoryCacheManager<ThirdPartyCommentCacheEntity>(CachePath);
        }
        public ICacheManager<CommentCacheEntity> CommentCacheManager { get; set; }

        public ICacheManager<MatchCacheEntity> MatchCacheManager { get; set; }

        public ICacheManager<RelatedCacheEntity> RelatedCacheManager { get; set; }

        public ICacheManager<ThirdPartyCommentCacheEntity> ThirdPartyCommentCacheManager { get; set; }
    }
}
