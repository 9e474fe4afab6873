/*
 * Settings page for clearing cached data. The Cache control only loads its XAML, while
 * CacheViewModel exposes one command per cache kind. Every command first asks for confirmation
 * through IsConfirm and returns early unless the user answers Yes. It then clears its cache
 * through an injected accessor or manager, blocking on the returned task where there is one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torlatro.EventService;
using Torlatro.Acplay.Client.Pages;
using Torlatro.Injection.ModernUI;
using FirstFloor.ModernUI.Presentation;
using Zensatec.Cache.Accessor;
using FirstFloor.ModernUI.Windows.Controls;
using Zensatec.Cache.Entity;
using Zensatec.ClientModel;
namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// Cache.xaml 的交互逻辑
    /// </summary>
    public partial class Cache : UserControl
    {
        public Cache()
        {
            InitializeComponent();
        }
    }

    public class CacheViewModel : Injection.ModernUI.InjectedNotifyPropertyChanged
    {
        #region 依赖注入
        /// <summary>
        /// The command lambdas read these properties when they run, not at construction, so
        /// injection can finish after the constructor has built the commands.
        /// </summary>
        [Injection.Inject]
        public ICacheEntityManager CacheManager { get; set; }
        [Injection.Inject]
        public ISendCommentCacheAccessor SendCommentCacheAccessor { get; set; }
        [Injection.Inject]
        public ICommentCacheAccessor CommentCacheAccessor { get; set; }
        [Injection.Inject]
        public IMatchCacheAccessor MatchCacheAccessor { get; set; }
        [Injection.Inject]
        public IRelatedCacheAccessor RelatedCacheAccessor { get; set; }
        #endregion
        #region 命令
        public ICommand ClearSendCommentCache { get; set; }
        public ICommand ClearMatchCache { get; set; }
        public ICommand ClearCommentCache { get; set; }
        public ICommand ClearRelatedCache { get; set; }
        public ICommand ClearThirdPartyCommentCache { get; set; }
        #endregion
        #region 构造函数
        public CacheViewModel()
        {
            ClearSendCommentCache = new RelayCommand(_ =>
            {
                if (!IsConfirm())
                {
                    return;
                }
                // Reading Result blocks until the full list of sent-comment entries is available.
                var cache = SendCommentCacheAccessor.GetAllSendCommentCache();
                // Entries are removed one at a time by CID, and each removal is waited on before
                // the next starts; an empty list removes nothing.
                cache.Result.ForEach(sendComment=>SendCommentCacheAccessor.RemoveSendCommentCache(sendComment.CID).Wait());
            });
            ClearMatchCache = new RelayCommand(_ =>
            {
                if (!IsConfirm())
                {
                    return;
                }
                // Waiting keeps the command from returning until the match cache has been cleared.
                MatchCacheAccessor.ClearAllMatch().Wait();
            });
            ClearCommentCache = new RelayCommand(_ =>
            {
                if (!IsConfirm())
                {
                    return;
                }
                CommentCacheAccessor.ClearComments().Wait();
            });
            ClearRelatedCache = new RelayCommand(_ =>
            {
                if (!IsConfirm())
                {
                    return;
                }
                RelatedCacheAccessor.ClearAllRelated().Wait();
            });
            ClearThirdPartyCommentCache = new RelayCommand(_ =>
            {
                if (!IsConfirm())
                {
                    return;
                }
                // This call returns no task, so there is nothing to wait on.
                CacheManager.ThirdPartyCommentCacheManager.RemoveAll();
            });
        }
        #endregion
        #region 是否确定操作
        private bool IsConfirm()
        {
            var result = ModernDialog.ShowMessage("该操作不可恢复，确定要执行吗？" + Environment.NewLine + "执行该操作后推荐生效方法：清空缓存，然后重启弹弹play，建议不要在播放过程中执行", "警告", System.Windows.MessageBoxButton.YesNo);
            // Only Yes confirms; No, or a dialog closed without a choice (null), counts as
            // refusal.
            return result.HasValue && result.Value;
        }
        #endregion
    }
}
