/*
 * Maps each client service and cache accessor interface to one implementation type in the shared
 * default injection context, so other code can ask that context for the interface instead of
 * building the class itself. RegisterInjection holds no state of its own, and everything it sets
 * up lives in InjectionContext.Default.
 */
using Torlatro.Injection;
using Zensatec.ClientModel;
using Zensatec.Cache.Accessor;
using Torlatro.Acplay.Client.Model.Implementation;
using Torlatro.DmEngine;
namespace Torlatro.Acplay.Client.Model
{
    /// <summary>
    /// 注入管理类
    /// </summary>
    public static class ManagerRegister
    {
        /// <summary>
        /// 注入，全部为单例
        /// </summary>
        public static void RegisterInjection()
        {
            // Every Bind call in this method passes true, which the summary above ties to
            // singleton registration. A new binding should pass the same flag, and should name an
            // interface and an implementing class like the pairs here.
            InjectionContext.Default.Bind<IContext, PlaybackContext>(true);//数据上下文
            InjectionContext.Default.Bind<ICommentManager, CommentSender>(true);//评论管理
            InjectionContext.Default.Bind<IMatchManager, FileMatchManager>(true);//匹配管理
            InjectionContext.Default.Bind<ICacheEntityManager, CacheEntityManagerImplementation>(true);//缓存植入类,全局唯一
            InjectionContext.Default.Bind<IFrameHelperManager, FrameHelperManagerImplementation>(true);//FrameHelper管理类
            InjectionContext.Default.Bind<IUpdateManager, UpdateManager>(true);//更新管理类
            InjectionContext.Default.Bind<IFilterManager, FilterManager>(true);//屏蔽管理
            InjectionContext.Default.Bind<IDistributionTaskManager, EpisodeDistributionTaskManager>(true);//分布式任务管理
            InjectionContext.Default.Bind<ICommandManager, CommandManagerImplementation>(true);//命令分发管理
            InjectionContext.Default.Bind<IUserManager, UserManager>(true);//用户管理类
            InjectionContext.Default.Bind<IShareManager, ShareManager>(true);//本机共享管理类
            InjectionContext.Default.Bind<IPlayListManager, PlayListManager>(true);//播放列表管理类
            InjectionContext.Default.Bind<ILoadManager, LoadManager>(true);//本地加载类管理
            InjectionContext.Default.Bind<IThirdPartyManager, ThirdPartyManager>(true);//第三方管理类
            InjectionContext.Default.Bind<ITvManager, TvManager>(true);//新番管理类
            InjectionContext.Default.Bind<IRecentPlayManager, RecentPlayManager>(true);//最近播放记录管理类
            InjectionContext.Default.Bind<IStory, Story>(true);//弹幕引擎

            // This second group binds the cache accessor interfaces from the Zensatec cache
            // namespace, using the same context and the same true flag as the managers above.
            InjectionContext.Default.Bind<IMatchCacheAccessor, MatchCacheAccessor>(true);
            InjectionContext.Default.Bind<IPlayListAccessor, PlayListAccessor>(true);
            InjectionContext.Default.Bind<IRelatedCacheAccessor, RelatedCacheAccessor>(true);
            InjectionContext.Default.Bind<ICommentCacheAccessor, CommentCacheAccessor>(true);
            InjectionContext.Default.Bind<ISendCommentCacheAccessor, SendCommentCacheAccessor>(true);
            InjectionContext.Default.Bind<IRecentPlayAccessor, RecentPlayAccessor>(true);
        }


    }
}
