/*
 * Loads a video file or network stream into the shared player context and gathers the danmaku
 * comments shown over it. LoadMediaFile drives the sequence: it stops any previous kernel, chooses
 * and initializes a player kernel, and for local files it resolves a match, merges comments from
 * the match service or its cache, same-directory comment files, related sources and an optional
 * third-party dialog, then filters and saves them before opening the file. Progress goes through
 * the Progress setter, which forwards each value to the callback stored for the length of one
 * LoadMediaFile call. The MatchContext field remembers the last file name and match, so when
 * several candidates are found, a later load of a similarly named file can pick the same anime
 * without asking the user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Zensatec.ClientModel;
using Torlatro.DmEngine;
using System.Text.RegularExpressions;
using Torlatro.Acplay.ClientLibrary.Provider;
using Torlatro.Acplay.Client.AppWindow.ThirdParty;
using System.Collections.Generic;
using Zensatec.Configuration;
using System.IO;
using Zensatec.Provider;
using System.Windows;
using System.Collections.Concurrent;
using Torlatro.Acplay.Client.AppWindow;
using Torlatro.Injection;
using Zensatec.Cache.Accessor;
using Zensatec.ClientModel.Cache;
using Zensatec.Cache.Entity;
using Zensatec.Player;
using FirstFloor.ModernUI;
using Torlatro.Log;
using Torlatro.Acplay.Client.Player;
using Torlatro.EventService;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    /// <summary>
    /// Most state lives in the injected CurrentContext. The methods below replace its player
    /// kernel, current file, URI, match and match type, and fill its visible comment collection, so
    /// other parts holding the same context see each load's results.
    /// </summary>
    public class LoadManager : GeneralInjected, ILoadManager
    {
        // 用于过滤弹幕
        [Inject]
        public IFilterManager FilterManager { get; set; }
        // 用于管理当前上下文
        [Inject]
        public IContext CurrentContext { get; set; }
        // 用于匹配
        [Inject]
        public IMatchManager MatchManager { get; set; }
        // 用于得到播放器部件
        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }
        // 用于保存弹幕
        [Inject]
        public ICacheEntityManager CacheEntityManager { get; set; }

        /// <summary>
        /// Stores the chosen match for a file. GetMatch writes to it whenever it picks a match
        /// automatically.
        /// </summary>
        [Inject]
        public IMatchCacheAccessor MatchCacheAccessor { get; set; }

        /// <summary>
        /// Per-episode comment cache keyed by the integer episode id. GetDanmakuFromLastMatch reads
        /// it first and writes to it after each successful server fetch for a normal match.
        /// </summary>
        [Inject]
        public ICommentCacheAccessor CommentCacheAccessor { get; set; }

        /// <summary>
        /// Fetches an episode's comments from the server in GetDanmakuFromLastMatch.
        /// </summary>
        [Inject]
        public ICommentManager CommentManager { get; set; }

        // 用于匹配上下文
        readonly MatchContext context = new MatchContext();

        string filePath;                        // 当前正在载入的文件完整路径
        Action<int> changeProgressAction;       // 用于让UI线程调用的修改进度条的函数

        /// <summary>
        /// Backing value for Progress. The setter calls changeProgressAction without a null check,
        /// so Progress may only be set while a LoadMediaFile call has stored its callback.
        /// </summary>
        private int progress = 0;
        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                // Each set hands the callback to DispatchHelper at Normal priority rather than
                // calling it directly, so the progress bar is updated through the dispatcher.
                DispatchHelper.Invoke(() => { changeProgressAction(progress); }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// 载入视频文件或网络流
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="changeTextAction">修改上方文字的函数</param>
        /// <param name="changeProgressAction">修改进度条的函数</param>
        /// <returns>操作的任务</returns>
        public async Task LoadMediaFile(string filePath, Action<string> changeTextAction, Action<int> changeProgressAction)
        {
            // The callback is stored before Progress is first set, because the setter calls it
            // unconditionally.
            this.changeProgressAction = changeProgressAction;
            // Progress goes 0, 10, 50 for network sources, or 0, 10, 20, 40, 75, 80, 90, 95 for
            // local files, and always ends at 100 in the finally block.
            Progress = 0;
            this.filePath = filePath;
            try
            {
                Logger.Info(Resource.BuRongLoadLoadMediaFile);
                changeTextAction(Resource.ZhengZaiQingChuHuanChong);
                // The player records the playing file's resume point while the old kernel still
                // holds its position. Before the player exists the hub finds no handler and goes on.
                await EventHub.Enqueue<object>("PlayNextItem", null);
                // Stops any previous kernel and resets MatchType to NeedMatch. Network sources
                // keep that value, because only the local-file branch runs GetMatch.
                PrepareForLoad();
                Progress = 10;
                // The order of the checks matters. The keyword test comes first, then any absolute
                // non-file URI. Everything else, including relative paths and file URIs, is
                // handled as a local video.
                if (IsNetworkStreamKeyword(filePath))      // 按性能选择内核打开网络流
                {
                    // 移除之前的弹幕
                    CurrentContext.VisualItemCollection.ClearVisualDmItems();
                    // Network streams skip matching and comment loading. Only the kernel is
                    // replaced, and the stream is opened from CurrentContext.CurrentUri, which
                    // this method reads but never assigns, so it must be set before the call.
                    await SelectKernelByPerformance();
                    // 载入
                    Progress = 50;
                    await TaskEx.Run(() => CurrentContext.PlayerKernel.LoadNetworkStream(CurrentContext.CurrentUri));
                }
                else if (IsNetworkUrl(filePath))    // 网络地址
                {
                    // 移除之前的弹幕
                    CurrentContext.VisualItemCollection.ClearVisualDmItems();
                    // Plain network addresses always use the VLC kernel, whatever the UseVlcKernel
                    // setting says.
                    await InitializeVlcKernel();
                    // 载入
                    Progress = 50;
                    await TaskEx.Run(() => CurrentContext.PlayerKernel.LoadNetworkStream(CurrentContext.CurrentUri));
                }
                else                                                // 额外则认为是视频文件
                {
                    // The kernel is created and initialized first. The video itself is opened only
                    // at the end, once all comments are loaded and filtered.
                    await LoadVideo();
                    Progress = 20;
                    Logger.Info(Resource.BuShiHuanChongWenJianQingKongHuanChong);
                    CurrentContext.CurrentFile = new FileInformation() { FilePath = filePath };
                    CurrentContext.CurrentUri = null;           // URI清空
                    changeTextAction(Resource.ZhengZaiJiaZaiPiPeiXinXi);
                    // 进行匹配
                    CurrentContext.CurrentMatch = await GetMatch(CurrentContext.CurrentFile, context);
                    Progress = 40;
                    changeTextAction(Resource.ZhengZaiJiaZaiDanmu);
                    // 加载弹幕
                    var matchResults = await GetComments(CurrentContext.CurrentMatch, CurrentContext.CurrentFile);
                    Progress = 75;
                    // Clears again just before adding, so only this load's comments remain even
                    // when PrepareForLoad skipped its clear because no kernel existed.
                    CurrentContext.VisualItemCollection.ClearVisualDmItems();
                    CurrentContext.VisualItemCollection.AddDmItems(matchResults);
                    Logger.Info(Resource.ZhengZaiJiaZaiBenDiDanmu + CurrentContext.VisualItemCollection.VisualDmItems.Count);
                    Progress = 80;
                    // 加载第三方弹幕
                    changeTextAction(Resource.ZhengZaiJiaZaiDiSanFang);
                    // The current visible count decides whether the third-party dialog is shown at
                    // all. The returned items are appended to the same collection.
                    CurrentContext.VisualItemCollection.AddDmItems(LoadThirdPartyDanmaku(CurrentContext.VisualItemCollection.VisualDmItems.Count ,CurrentContext.CurrentMatch, CurrentContext.CurrentFile));
                    Logger.Info(Resource.ZhengZaiJiaZaiWanDanmuJiYouDanmuShuLiang + CurrentContext.VisualItemCollection.VisualDmItems.Count);
                    Progress = 90;
                    // 过滤弹幕并缓存
                    Logger.Info(Resource.ZhengZaiGuoLvBenDiDanmu);
                    // All visible items, both local and third-party, go through the filter and are
                    // saved in one call.
                    await FilterManager.ApplyFilterAndSave(CurrentContext.VisualItemCollection.VisualDmItems);
                    Progress = 95;
                    // 打开视频
                    Logger.Info(Resource.ZhengZaiJiaZaiShiPin);
                    // Opens the path held in CurrentFile, which was built from the filePath
                    // argument earlier in this branch.
                    await TaskEx.Run(() => CurrentContext.PlayerKernel.LoadMediaFile(CurrentContext.CurrentFile.FilePath));
                }
            }
            catch (AggregateException ae)
            {
                foreach (Exception item in ae.InnerExceptions)
                {
                    MessageBox.Show(Resource.JiaZaiChuXianYiChang + item);
                    Logger.Error(item, Resource.LoadMediaFileException);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resource.JiaZaiChuXianYiChang + ex);
                Logger.Error(ex, Resource.LoadMediaFileException);
            }
            finally
            {
                // Runs on success and on failure. The final 100 is reported before the callback is
                // cleared, so Progress must not be set again until the next LoadMediaFile stores a
                // new callback.
                Progress = 100;
                Logger.Info(Resource.JieShuLoadMediaFile);
                this.changeProgressAction = null;
            }
        }

        /// <summary>
        /// 预加载弹幕接口
        /// </summary>
        /// <param name="filePath">要进行预加载的文件路径</param>
        /// <param name="context">匹配上下文</param>
        /// <returns>操作的Task</returns>
        public async Task PreloadComments(string filePath, MatchContext context)
        {
            // Runs the same match and comment steps as a local load, but into local variables.
            // Nothing is added to the visible items and the comment list is discarded, though
            // GetMatch still sets CurrentContext.MatchType and updates the given context, and the
            // fetch steps still write their caches.
            var fi = new FileInformation() { FilePath = filePath };
            var mr = await GetMatch(fi, context);
            var dmList = await GetComments(mr, fi);
            // Can still open the third-party dialog when the preloaded count is below the
            // threshold.
            LoadThirdPartyDanmaku(dmList.Count, mr, fi);
        }

        /// <summary>
        /// 判断是否为按性能选择内核的网络流标识
        /// </summary>
        /// <param name="filePath">载入的路径</param>
        /// <returns>是否为该标识</returns>
        private static bool IsNetworkStreamKeyword(string filePath)
        {
            // Case-insensitive, culture-invariant equality with the whole resource value, not a
            // prefix test.
            return filePath.Equals(Resource.NetworkStreamKeyword, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// 判断是否为网络地址
        /// </summary>
        /// <param name="filePath">载入的路径</param>
        /// <returns>是否以网络地址前缀开头</returns>
        private static bool IsNetworkUrl(string filePath)
        {
            // An absolute address of any scheme but file (http, https, rtmp, ...) is a network address.
            return Uri.TryCreate(filePath, UriKind.Absolute, out var uri) && !uri.IsFile;
        }

        /// <summary>
        /// 载入弹幕文件
        /// </summary>
        /// <param name="filePath">弹幕路径</param>
        /// <returns>操作任务</returns>
        public async Task LoadCommentFile(string filePath)
        {
            // The provider is chosen by path. A path with no provider is ignored without any log
            // entry.
            var provider = CommentProviderFactory.GetProviderFromUrl(filePath);
            if(provider != null)
            {
                try
                {
                    // Reads the whole file synchronously, then parses it. Any read or parse
                    // failure is logged as a warning and adds nothing.
                    var commentsFromXml = await provider.ParseInputString(File.ReadAllText(filePath));
                    var fileName = Path.GetFileName(filePath);
                    // Tags every comment with the bare file name as its provider, so a path ending
                    // in \ep1.xml gives ep1.xml.
                    commentsFromXml.ForEach((c) => { c.Provider = fileName; });
                    // Only the items returned by AddDmItems are passed to the filter, not the
                    // whole visible collection.
                    var visualItems = CurrentContext.VisualItemCollection.AddDmItems(commentsFromXml);
                    await FilterManager.ApplyFilterAndSave(visualItems);
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, Resource.JiaZaiUrlByCommentProviderYiChang);
                }
            }
        }

        /// <summary>
        /// 载入字幕文件
        /// </summary>
        /// <param name="filePath">字幕路径</param>
        /// <returns>操作任务</returns>
        public async Task LoadSubtitleFile(string filePath)
        {
            // Does nothing when no kernel has been created yet.
            if (CurrentContext.PlayerKernel != null)
                CurrentContext.PlayerKernel.LoadSubtitle(filePath);
        }

        /// <summary>
        /// 处理第三方弹幕
        /// </summary>
        /// <param name="localCount">当前本地弹幕数</param>
        /// <param name="matchResult">匹配结果</param>
        /// <param name="fileInfo">文件信息</param>
        /// <returns></returns>
        private List<DmItem> LoadThirdPartyDanmaku(int localCount, MatchResult matchResult, FileInformation fileInfo)
        {
            // Skips the dialog when local comments already reach the configured threshold. With a
            // threshold of 1000, 999 local comments still show the dialog, and 1000 do not.
            if (localCount >= GlobalConfig.Connection.Config.AcplayCommentThresholdCount)               // 如果超过阈值则取消联动
                return new List<DmItem>();
            try
            {
                Logger.Info(Resource.CiShiXiuBuanJiaZaiDiSanFangDanmu);
                ThirdPartyWindowViewModel thirdPartyWindowViewModel = new ThirdPartyWindowViewModel(matchResult, fileInfo.FilePath);
                var thirdPartyDialog = new ThirdPartyWindow(thirdPartyWindowViewModel);
                // The view model is read after ShowDialogEx returns, and a null DmItems becomes an
                // empty list.
                thirdPartyDialog.ShowDialogEx();
                return thirdPartyWindowViewModel.DmItems ?? new List<DmItem>();
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, Resource.JiaZaiThirdPartyAddress); // 记录错误，但不影响使用
            }
            return new List<DmItem>();
        }

        /// <summary>
        /// 加载匹配结果对应的弹幕和同目录弹幕文件，数量不足时再加载相关弹幕
        /// </summary>
        /// <param name="currentMatch">匹配结果</param>
        /// <param name="currentFile">文件信息</param>
        /// <returns>一个Task</returns>
        private async Task<List<DmItem>> GetComments(MatchResult currentMatch, FileInformation currentFile)
        {
            // Starts empty, so a failure in either source still lets the related-comment fallback
            // below run.
            var comments = new List<DmItem>();
            try
            {
                // Both sources run concurrently, and AddRange runs only after both finish. If
                // either task throws, neither list is kept and the exception is logged.
                Task<List<DmItem>>[] taskParseListArray = new Task<List<DmItem>>[] { 
                    GetDanmakuFromLastMatch(currentMatch),
                    GetCommentsFromXml(currentFile)
                };
                (await TaskEx.WhenAll(taskParseListArray)).ToList().ForEach(comments.AddRange);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, Resource.JiaZaiDanmuYiChang);
            }

            // The fallback uses the combined count. With a threshold of 1000, 600 server comments
            // plus 300 file comments give 900, so related sources are fetched and appended.
            if(comments.Count < GlobalConfig.Connection.Config.AcplayCommentThresholdCount)
            {
                // 弹幕数不足时载入相关弹幕
                var commentsFromRelated = await GetDanmakuFromRelatedACPlay(currentFile);
                comments.AddRange(commentsFromRelated);
            }

            return comments;
        }

        /// <summary>
        /// 停止当前播放并重置匹配状态
        /// </summary>
        private void PrepareForLoad()
        {
            // Without an existing kernel there is nothing to stop, and the comment collection is
            // left as it is.
            if (CurrentContext.PlayerKernel != null)
            {
                CurrentContext.PlayerKernel.Stop();
                CurrentContext.VisualItemCollection.ClearVisualDmItems();
            }
            // Reset on every load, before any branch chooses a kernel.
            CurrentContext.MatchType = MatchType.NeedMatch;
        }

        /// <summary>
        /// 初始化VLC内核
        /// </summary>
        /// <returns></returns>
        private async Task InitializeVlcKernel()
        {
            // Always builds a new VLC kernel and copies the three video settings into its
            // InitializeParameter before Initialize is called.
            CurrentContext.PlayerKernel = PlayerGenerator.GetPlayerKernel(PlayerKernel.VlcPlayer);
            CurrentContext.PlayerKernel.InitializeParameter.EnableHardwareAcceleration = GlobalConfig.Video.Config.EnableHardwareAcceleration;
            CurrentContext.PlayerKernel.InitializeParameter.EnableSubtitleAutoDetection = GlobalConfig.Video.Config.EnableSubtitleAutoDetection;
            CurrentContext.PlayerKernel.InitializeParameter.SubtitleAutoDetectLevel = GlobalConfig.Video.Config.SubtitleAutoDetectLevel;
            // Initialize runs on a pool thread and is awaited, so the kernel is initialized when
            // this method returns.
            await TaskEx.Run(() => CurrentContext.PlayerKernel.Initialize());
        }

        /// <summary>
        /// 按机器性能选择内核
        /// </summary>
        /// <returns></returns>
        private async Task SelectKernelByPerformance()
        {
            // A performance level of exactly 1 picks the lightweight stream kernel, and any other
            // level picks the standard one. Unlike the other two kernel setups, no video settings
            // are copied here.
            CurrentContext.PlayerKernel = DanmakuScheduler.GetPerformanceLevel() == 1
                ? PlayerGenerator.GetPlayerKernel(PlayerKernel.LightweightStreamPlayer)
                : PlayerGenerator.GetPlayerKernel(PlayerKernel.StandardStreamPlayer);
            await TaskEx.Run(() => CurrentContext.PlayerKernel.Initialize());
        }

        /// <summary>
        /// 按设置选择内核并初始化
        /// </summary>
        /// <returns></returns>
        private async Task LoadVideo()
        {
            Logger.Info(Resource.LoadVideo + GlobalConfig.Video.Config.UseVlcKernel);
            // UseVlcKernel picks VLC, otherwise the FFmpeg kernel is used. Both then get the same
            // three settings before initialization.
            if (GlobalConfig.Video.Config.UseVlcKernel)
            {
                CurrentContext.PlayerKernel = PlayerGenerator.GetPlayerKernel(PlayerKernel.VlcPlayer);
            }
            else
            {
                CurrentContext.PlayerKernel = PlayerGenerator.GetPlayerKernel(PlayerKernel.FfmpegPlayer);
            }
            CurrentContext.PlayerKernel.InitializeParameter.EnableHardwareAcceleration = GlobalConfig.Video.Config.EnableHardwareAcceleration;
            CurrentContext.PlayerKernel.InitializeParameter.EnableSubtitleAutoDetection = GlobalConfig.Video.Config.EnableSubtitleAutoDetection;
            CurrentContext.PlayerKernel.InitializeParameter.SubtitleAutoDetectLevel = GlobalConfig.Video.Config.SubtitleAutoDetectLevel;
            await TaskEx.Run(() => CurrentContext.PlayerKernel.Initialize());
        }
        
        /// <summary>
        /// 从视频同目录下的弹幕文件中载入
        /// </summary>
        /// <param name="fileInformation"></param>
        /// <returns></returns>
        private async Task<List<DmItem>> GetCommentsFromXml(FileInformation fileInformation)
        {
            Logger.Info(Resource.ChangShiJiaZaiTongMuLuDanmu);
            var commentsFromXml = new List<DmItem>();
            try
            {
                // Scans only the video's own directory, not its subdirectories.
                var directory = Path.GetDirectoryName(fileInformation.FilePath);
                var files = Directory.GetFiles(directory);
                // Filtering is lazy, so each file is tested only when WhenAll enumerates the
                // sequence.
                var matches = files.Where((fileInDir) => IsSiblingCommentFile(fileInDir, fileInformation.FilePath));
                // Each matching file is read and parsed on its own pool task. WhenAll waits for
                // all of them, so when one file fails, the others' comments are still added before
                // the exception is logged and the partial list is returned.
                await TaskEx.WhenAll(matches.Select((path) => TaskEx.Run(async () =>
                {
                    Logger.Info(Resource.JiaZaiBenDiDanmuWenJian + path);
                    var provider = CommentProviderFactory.GetProviderFromUrl(path);
                    if (provider != null)
                    {
                        var parsedComments = await provider.ParseInputString(File.ReadAllText(path));
                        var fileName = Path.GetFileName(path);
                        parsedComments.ForEach((c) => { c.Provider = fileName; });
                        // The list is shared by the concurrent tasks and List is not thread-safe,
                        // so each append takes the lock.
                        lock (commentsFromXml)
                        {
                            commentsFromXml.AddRange(parsedComments);
                        }
                    }
                })));
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, Resource.JiaZaiShiFaiDiao);
            }

            return commentsFromXml;
        }

        /// <summary>
        /// 判断目录中的文件是否为该视频的弹幕文件
        /// </summary>
        /// <param name="fileInDir">目录中的文件</param>
        /// <param name="videoPath">视频路径</param>
        /// <returns>是否为对应的弹幕文件</returns>
        private static bool IsSiblingCommentFile(string fileInDir, string videoPath)
        {
            // Only files that some comment provider accepts can qualify.
            if (CommentProviderFactory.GetProviderFromUrl(fileInDir) == null)
                return false;
            var videoName = Path.GetFileNameWithoutExtension(videoPath);
            // Takes the first, shortest bracketed group. For a video named Show 01 [1080p] [v2]
            // the value is [1080p], so a sibling named [1080p].xml qualifies.
            Match nameMatch = Regex.Match(videoName, "\\[.*?]");
            if (nameMatch.Success && nameMatch.Value.Equals(Path.GetFileNameWithoutExtension(fileInDir)))
                return true;
            // Otherwise the sibling's full name must start with the video's name without its
            // extension, e.g. Show 01.xml for Show 01.mp4. The test is case-sensitive, so show
            // 01.xml does not qualify.
            return Path.GetFileName(fileInDir).StartsWith(videoName);
        }

        /// <summary>
        /// 尝试从匹配结果对应的弹幕获取弹幕
        /// </summary>
        /// <returns>加载到的弹幕</returns>
        private async Task<List<DmItem>> GetDanmakuFromLastMatch(MatchResult matchResult)
        {
            // A null match yields no comments and skips both the cache and the server.
            if(matchResult == null)
            {
                return new List<DmItem>();
            }

            // EpisodeId is parsed as an integer cache key only for normal matches. Any other match
            // starts with an empty cache list.
            List<CommentEntity> cachedComments = matchResult.IsNormalMatch()
                ? await CommentCacheAccessor.FindCommentsOfEid(int.Parse(matchResult.EpisodeId))
                : new List<CommentEntity>();
            // The cache replaces the server fetch only when PreferCache is on and the cache holds
            // at least the threshold count. A smaller cache still goes to the server.
            if (GlobalConfig.Connection.Config.PreferCache && cachedComments.Count >= GlobalConfig.Connection.Config.AcplayCommentThresholdCount)
            {
                Logger.Info(Resource.DirectLoadCache);
                return cachedComments.Select(item => item.ToDmItem()).ToList();
            }
            else
            {
                Logger.Info(Resource.LoadFromAcplayServer);
            }

            // 缓存处理
            try
            {
                // Fetches from the server for any non-null match, normal or not.
                var commentResult = await CommentManager.GetComments(matchResult.EpisodeId, 0L);
                // 保存弹幕缓存
                if (matchResult.IsNormalMatch())
                {
                    // Only normal matches are written back, under the same integer episode id used
                    // for the read above.
                    await CommentCacheAccessor.AddComments(int.Parse(matchResult.EpisodeId), commentResult.Select(item => item.ToCommentEntity()).ToList());
                }
                Logger.Info(Resource.ZhengZaiJiaZaiWanDanmuJiYouDanmuShuLiang + commentResult.Count());
                return commentResult;
            }
            catch (Exception ex)
            {
                // On failure the earlier cache read is returned, which is empty when the match was
                // not normal.
                Logger.Warning(ex, Resource.JiaZaiCommentsYiChangYiLaiCache);
                // 获取失败时使用缓存
                return cachedComments.Select(item => item.ToDmItem()).ToList();
            }
        }

        /// <summary>
        /// 获取Match结果
        /// </summary>
        /// <param name="fileInfo">文件信息</param>
        /// <param name="context">默认匹配上下文</param>
        /// <returns></returns>
        private async Task<MatchResult> GetMatch(FileInformation fileInfo, MatchContext context)
        {
            // Stays null when no candidate is found, when the dialog leaves Result null, or when
            // the lookup throws. Callers then continue without a match.
            MatchResult matchResult = null;
            try
            {
                // The EnableMatchService setting is passed through, and the other two flags are
                // fixed.
                var matchResults = await MatchManager.GetMatches(fileInfo, true, GlobalConfig.Connection.Config.EnableMatchService, false);

                Logger.Info(Resource.HuoDeDaoMatchResultCount + matchResults.Count);
                // 通过匹配数量判断进行匹配
                if (matchResults.Count == 1)
                {
                    // A single candidate is taken automatically and cached for this file. Unlike
                    // the similar-name path, it is not posted through MatchManager.
                    matchResult = matchResults[0];
                    CurrentContext.MatchType = MatchType.AutoMatch;
                    await MatchCacheAccessor.AddOrUpdate(matchResult.ToMatchEntity(fileInfo));
                }
                else if (matchResults.Count > 1)
                {
                    // With several candidates, it first tries the previous match's anime when the
                    // file name is similar, and asks the user only if that finds nothing.
                    matchResult = FindSameAnimeMatch(context, fileInfo.ToVideoInformation().FileName, matchResults);
                    if (matchResult == null)
                    {
                        // The user's choice is neither cached nor posted here, and MatchType
                        // becomes ManualMatch whatever Result holds.
                        var chooseMatchDialogViewModel = new ChooseMatchWindowViewModel(matchResults, fileInfo, false);
                        var chooseMatchDialog = new ChooseMatchWindow(chooseMatchDialogViewModel);
                        chooseMatchDialog.ShowDialogEx();
                        matchResult = chooseMatchDialogViewModel.Result;
                        CurrentContext.MatchType = MatchType.ManualMatch;
                    }
                    else
                    {
                        CurrentContext.MatchType = MatchType.AutoMatch;
                        // 缓存这次的匹配结果
                        await MatchCacheAccessor.AddOrUpdate(matchResult.ToMatchEntity(fileInfo));
                        // An automatic choice among several candidates is both cached locally and
                        // posted through MatchManager.
                        await MatchManager.PostMatch(matchResult, fileInfo);
                    }
                }
                else
                {
                    // Zero candidates leave the file unmatched.
                    CurrentContext.MatchType = MatchType.NeedMatch;
                }
            }
            catch (Exception ex)
            {
                // Any failure marks the file NeedMatch and returns null. The exception is only
                // logged.
                CurrentContext.MatchType = MatchType.NeedMatch;
                if (ex is AggregateException)
                {
                    AggregateException ae = ex as AggregateException;
                    // Marking every inner exception as handled stops Handle from rethrowing.
                    ae.Handle((e) =>
                    {
                        Logger.Warning(ex, Resource.GetMatchesException);
                        return true;
                    });                                          // 吃掉，在函数调用处还会产生空白匹配
                }
                else
                    Logger.Warning(ex, Resource.GetMatchesException);
            }

            Logger.Info(matchResult == null ? Resource.DidNotGetMatch : string.Format(Resource.GetMatch, matchResult.EpisodeId, matchResult.AnimeTitle, matchResult.EpisodeTitle));
            
            // The context tracks only the latest outcome. A miss clears it, so the next file
            // cannot reuse an older match.
            if (matchResult == null)
                context.Clear();
            else
                context.Update(fileInfo.ToVideoInformation().FileName, matchResult);

            return matchResult;
        }

        /// <summary>
        /// 文件名与上一次匹配相似时，选出同一部动画的匹配结果
        /// </summary>
        /// <param name="context">匹配上下文</param>
        /// <param name="fileName">当前文件名</param>
        /// <param name="matches">候选匹配结果</param>
        /// <returns>选中的匹配结果，没有则为null</returns>
        private MatchResult FindSameAnimeMatch(MatchContext context, string fileName, List<MatchResult> matches)
        {
            // Gives up on names of four characters or fewer, on an empty context, or on a
            // similarity below 0.8 to the previous file name. Otherwise the first candidate with
            // the previous anime title wins, or null if none has it.
            if (fileName.Length <= 4 || context.IsEmpty() || StringSimilarity.Calculate(fileName, context.FileName) < 0.8)
                return null;
            // The AnimeTitle comparison is exact and ordinal.
            return matches.FirstOrDefault(mr => mr.AnimeTitle == context.MatchResult.AnimeTitle);
        }

        /// <summary>
        /// 获取相关弹幕
        /// </summary>
        /// <returns>加载到的弹幕</returns>
        private async Task<List<DmItem>> GetDanmakuFromRelatedACPlay(FileInformation fileInfo)
        {
            Logger.Info(Resource.SelectListWindow);
            try
            {
                // Lists related sources for the file and loads them all. Any exception discards
                // everything and yields an empty list.
                var relatedItems = await MatchManager.GetRelateds(fileInfo, true);
                Logger.Info(Resource.CountOfRelatedItem + relatedItems.Count);
                var dmItems = await GetDanmakuItems(relatedItems);

                if (dmItems != null)
                {
                    Logger.Info(Resource.DanmakuFromThirdPartyCount + dmItems.Count());
                    return dmItems;
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, Resource.JiaZaiRelateChanDan);
            }
            return new List<DmItem>();
        }
        
        /// <summary>
        /// 获取相关的弹幕
        /// </summary>
        /// <param name="relateds">相关集数</param>
        /// <returns>相关弹幕</returns>
        private async Task<List<DmItem>> GetDanmakuItems(IEnumerable<RelatedItem> relateds)
        {
            // A ConcurrentBag accepts adds from the parallel tasks without locking. The resulting
            // order need not follow the source order.
            var dmItems = new ConcurrentBag<DmItem>();
            var relatedItems = relateds.ToList();
            if (relatedItems.Count == 0)
                return dmItems.ToList();

            // Each related URL gets its own pool task, and URLs without a provider are skipped.
            var tasks = relatedItems.Select((ri) => TaskEx.Run(async () =>
            {
                var provider = CommentProviderFactory.GetProviderFromUrl(ri.Url);
                if (provider != null)
                {
                    var comments = await GetDanmakuFromURL(provider, ri.Url);
                    // Shifts each comment's time by the related item's offset, e.g. a comment at
                    // 10 with Shift 3 lands at 13.
                    comments.ForEach((c) => { c.Time += ri.Shift; });
                    comments.ForEach(dmItems.Add);
                }
            }));
            // If any task throws, WhenAll rethrows after all tasks finish, and the caller drops
            // the whole bag.
            await TaskEx.WhenAll(tasks);
            return dmItems.ToList();
        }

        private async Task<List<DmItem>> GetDanmakuFromURL(ICommentProvider provider, string url)
        {
            Logger.Info(Resource.CiYongHuanChongLaiGetDanmaku + url);
            // The provider's hash of the URL is the key for both reading and writing the
            // third-party cache.
            string hash = provider.GetHash(url);
            /*
             * 1.如果设置中PreferCache为真，则优先使用缓存的数据，
             *   没有缓存时从来源获取并写入缓存，失败则返回空列表
             * 2.否则直接从来源获取并写入缓存，失败时使用缓存
             */
            if (GlobalConfig.Connection.Config.PreferCache)
            {
                // Uses the first cached entry for the key. An entry with null Comments counts as a
                // miss.
                var thirdPartyDanmaku = CacheEntityManager.ThirdPartyCommentCacheManager.QueryCache(hash).FirstOrDefault();
                if(thirdPartyDanmaku != null && thirdPartyDanmaku.Comments != null)
                {
                    return new List<DmItem>(thirdPartyDanmaku.Comments);
                }
                try
                {
                    var comments = await provider.GetComments(url);
                    // Successful fetches are stored under the hash before being returned.
                    CacheEntityManager.ThirdPartyCommentCacheManager.AddCache(new ThirdPartyCommentCacheEntity() { Key = hash, Comments = comments.ToArray() });
                    return comments;
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, Resource.JiaZaiCommentCiShiAndUseCacheYiChang);
                    return new List<DmItem>();
                }
            }
            // Without PreferCache the source is always tried first. The cache is read only if the
            // fetch or the cache write throws.
            List<DmItem> ret = new List<DmItem>();
            try
            {
                ret = await provider.GetComments(url);
                CacheEntityManager.ThirdPartyCommentCacheManager.AddCache(new ThirdPartyCommentCacheEntity() { Key = hash, Comments = ret.ToArray() });
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, Resource.JiaZaiCommentCiShiAndUseCacheYiChang);
                var thirdPartyDanmaku = CacheEntityManager.ThirdPartyCommentCacheManager.QueryCache(hash).FirstOrDefault();
                // A missing entry, or one with null Comments, gives an empty list.
                ret = (thirdPartyDanmaku == null || thirdPartyDanmaku.Comments == null) ? new List<DmItem>() : new List<DmItem>(thirdPartyDanmaku.Comments);
            }
            return ret;
        }
    }
}
