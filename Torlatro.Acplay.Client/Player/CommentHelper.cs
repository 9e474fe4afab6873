/*
 * Builds the player's system comments: startup tips that depend on how the video was loaded, and a
 * fixed series of ad comments. It reads playback state from the injected context and the
 * recent-play record. Clicking a tip can open the match chooser, then reload the file through the
 * frame helper, or post the last exit time on the event hub. CreateAdTexts depends on the static
 * performance level held by DanmakuScheduler.
 */
using Zensatec.ClientModel;
using Torlatro.Acplay.Client.AppWindow;
using Torlatro.DmEngine;
using Torlatro.EventService;
using System;
using System.Collections.Generic;

namespace Torlatro.Acplay.Client.Player
{

    public class CommentHelper : Injection.GeneralInjected
    {
        [Injection.Inject]
        public IContext Context { get; set; }

        [Injection.Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        [Injection.Inject]
        public IRecentPlayManager RecentPlayManager { get; set; }
        
        /// <summary>
        /// A local file gets a match tip for automatic or manual matches, then a resume tip if an
        /// exit time was stored. Any other load type gets one fixed notice.
        /// </summary>
        public List<VisualDmItem> CreateSystemTips()
        {
            var ret = new List<VisualDmItem>();
            // 第一条提示为播放类型
            if (Context.GetLoadType() == LoadType.CurrentLocalFile)
            {
                // 在线加载，比照视频文件信息加载提示
                if (Context.MatchType == MatchType.AutoMatch ||
                    Context.MatchType == MatchType.ManualMatch)
                {
                    // 提示匹配对象
                    string showinfo = string.Empty;
                    // Only the automatic and manual match types reach here, so showinfo is always set.
                    switch (Context.MatchType)
                    {
                        case MatchType.AutoMatch:
                            // Reads CurrentMatch, so an automatic match must have set it before
                            // the tips are built.
                            showinfo = "本视频文件匹配的番剧: " + Context.CurrentMatch.AnimeTitle +  " " +  Context.CurrentMatch.EpisodeTitle;
                            break;
                        case MatchType.ManualMatch:
                            showinfo = "本视频文件被近似匹配，点击搜索";
                            break;
                    }
                    var helpDm = new DmItem
                    {
                        Message = showinfo,
                        Time = 1,
                        Mode = TextMode.Bottom
                    };
                    // The click opens the match chooser as a modal dialog and returns once it
                    // closes.
                    var helpDmItem = new VisualDmItem(helpDm)
                    {
                        ForceDisplay = true,
                        OnClick = () =>
                        {
                            // 调出搜索窗口
                            var viewModel = new ChooseMatchWindowViewModel(null, this.Context.CurrentFile, showSearchTab: false);
                            var window = new ChooseMatchWindow(viewModel);
                            FirstFloor.ModernUI.WindowExtensions.ShowDialogEx(window);
                            // A null result means the dialog closed without a choice, so the
                            // current match stays as it was.
                            if (viewModel.Result != null)
                            {
                                this.Context.CurrentMatch = viewModel.Result;
                                // LoadFile is a delegate that may not be assigned; the file is
                                // reloaded so the new match takes effect.
                                if (FrameHelperManager.LoadFile != null)
                                {
                                    FrameHelperManager.LoadFile(Context.CurrentFile.FilePath);
                                }
                            }
                        }
                    };
                    ret.Add(helpDmItem);
                }

                // Result blocks the calling thread until the asynchronous lookup finishes.
                var lastExitTime = RecentPlayManager.GetExitTimeOfFile(Context.CurrentFile).Result;
                // Exit times within one second of zero, of either sign, produce no tip. For
                // example, 75 seconds shows as 00:01:15 and 0.4 shows nothing.
                if (Math.Abs(lastExitTime) > 1.0)
                {
                    // 在线加载时，如果有上次播放的记录，提示上次播放记录
                    ret.Add(new VisualDmItem(new DmItem
                        {
                            Message = $"上次播放: [{TimeSpan.FromSeconds(lastExitTime).ToString(@"hh\:mm\:ss")}] 继续播放?",
                            Time = 1.5f,
                            Mode = TextMode.Bottom
                        })
                        {
                            ForceDisplay = true,
                            OnClick = async () =>
                            {
                                // Posts lastExitTime, captured when the tip was built, under the
                                // reset-exit-time key.
                                await EventHub.Enqueue(TvConst.Player_FrameHelper_ResetExitTime, lastExitTime);
                            }
                        });
                }
            }
            else
            {
                ret.Add(new VisualDmItem(new DmItem
                {
                    Message = "禁止本地视频爆炸。",
                    Time = 1,
                    Mode = TextMode.Bottom
                }) { ForceDisplay = true });
            }
            return ret;
        }

        /// <summary>
        /// Ads are added only for URI loads at performance level 2. The 48 items are timed at i ×
        /// 1800 (0, 1800, …, 84600), which is every half hour over 23.5 hours when Time is read in
        /// seconds.
        /// </summary>
        public List<VisualDmItem> CreateAdTexts()
        {
            var ret = new List<VisualDmItem>();
            if (Context.GetLoadType() == LoadType.Uri)
            {
                // The level is static and shared with DanmakuScheduler; it stays 0, and so gives
                // no ads, until SetPerformanceLevel is called.
                if (DanmakuScheduler.GetPerformanceLevel() == 2)
                {
                    for (int i = 0; i < 48; i++)
                    {
                        ret.Add(new VisualDmItem(new DmItem
                        {
                            Message = Context.AdText,
                            Time = i * 30 * 60,
                            Mode = TextMode.Ad
                        }) { ForceDisplay = true });
                    }
                }
            }
            return ret;
        }
    }
}
