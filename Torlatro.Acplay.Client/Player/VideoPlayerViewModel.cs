/*
 * Runs video playback for one player view and keeps an on-screen comment overlay (the injected
 * Story) in step with it. Loading goes through InitAndLoadMedia. It clears the container and
 * overlay, takes the kernel from Context, hooks its events, adds the kernel's visual element,
 * fills the overlay, starts playback, and polls until the kernel reports Playing. Kernel events
 * then arrive and their results are pushed onto the UI thread through DispatchHelper. These keep
 * the bindable time, progress and state properties current and update the shared _position field,
 * which sending comments, shifting comments and the recent-play history all read. UI commands act
 * on the same kernel, and several settings properties write their values straight back into
 * GlobalConfig.
 */
#pragma warning disable 618
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zensatec.Configuration;
using Zensatec.Player;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Acplay.Client.AppWindow;
using Torlatro.Configuration;
using Torlatro.DmEngine;
using Torlatro.EventService;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using Zensatec.ClientModel;
using Torlatro.Log;
using Newtonsoft.Json;


namespace Torlatro.Acplay.Client.Player
{
    /// <summary>
    /// The constructor reads the injected Story and Context, so both must already be set when the
    /// constructor body runs.
    /// </summary>
    public class VideoPlayerViewModel : InjectedNotifyPropertyChanged, IDisposable, IVideoPlayerViewModel
    {
        /// <summary>
        /// 视频呈现容器
        /// </summary>
        private readonly Panel _videoContainer;

        /// <summary>
        /// 播放内核 
        /// </summary>
        private IPlayerKernel _kernel;

        /// <summary>
        /// 弹幕时间调度器
        /// </summary>
        private DanmakuScheduler _scheduler;

        /// <summary>
        /// 弹幕生成器
        /// </summary>
        private readonly CommentHelper _commentHelper = new CommentHelper();

        /// <summary>
        /// 指示是否进行中
        /// </summary>
        private volatile bool _isLoadingProcess=false;

        /// <summary>
        /// 当前播放时间
        /// </summary>
        private TimeSpan _position = TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// 过滤发生变化
        /// </summary>
        public event EventHandler FilterChanged;

        /// <summary>
        /// These are filled in by injection; no member of this class assigns them.
        /// </summary>
        [Inject]
        public IContext Context { get; set; }
        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }
        [Inject]
        public ICommentManager CommentManager { get; set; }
        [Inject]
        public IFilterManager FilterManager { get; set; }
        [Inject]
        public IUserManager UserManager { get; set; }
        [Inject]
        public IPlayListManager PlayListManager { get; set; }
        [Inject]
        public ITvManager TvManager { get; set; }
        [Inject]
        public IRecentPlayManager RecentPlayManager { get; set; }

        [Inject]
        public IStory Story { get; set; }

        #region 命令绑定
        /// <summary>
        /// Every command is assigned in InitializeCommand, which the constructor calls first, so
        /// bindings never see a null command.
        /// </summary>
        public ICommand InitCommand { get; set; }
        public ICommand PlayCommand { get; set; }
        public ICommand PauseCommand { get; set; }
        public ICommand FullScreenCommand { get; set; }
        public ICommand RestoreCommand { get; set; }
        public ICommand RewindCommand { get; set; }
        public ICommand LargeRewindCommand { get; set; }
        public ICommand ForwardCommand { get; set; }
        public ICommand LargeForwardCommand { get; set; }
        public ICommand PlayPreviousItemCommand { get; set; }
        public ICommand PlayNextItemCommand { get; set; }
        public ICommand SeekCommand { get; set; }
        public ICommand SendCommentCommand { get; set; }
        public ICommand ResizeCommand { get; set; }
        public ICommand RestoreCurrentTimeCommand { get; set; }
        public ICommand SeekProgressCommand { get; set; }
        public ICommand ChangeAspectRatioCommand { get; set; }
        public ICommand ShiftCommentsCommand { get; set; }
        public ICommand ShiftSubtitleCommand { get; set; }
        public ICommand SetPlaybackRateCommand { get; set; }
        public ICommand ShareScreenCommand { get; set; }
        public ICommand SwitchSharingCommentCommand { get; set; }
        public ICommand SwitchAudioTrackCommand { get; set; }
        public ICommand ShowSwitchSubtitleWindowCommand { get; set; }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dmCanvas"></param>
        /// <param name="videoContainer"></param>
        public VideoPlayerViewModel(Canvas dmCanvas, Panel videoContainer)
        {
            // The container is stored before anything else runs. ActualStart and
            // AfterStreamCreated later clear it and add the kernel's element to it.
            this._videoContainer = videoContainer;
            InitializeCommand();
            Story.SetCanvas(dmCanvas);
            // These three subscriptions are the ones Dispose removes.
            Context.VisualItemCollection.VisualDmItemsChanged += VisualItemCollection_VisualDmItemsChanged;
            GlobalConfig.CommentAppearance.Saved += CommentAppearance_Saved;
            GlobalConfig.Appearance.Saved += Appearance_Saved;

            // The settings are pushed through the property setters. Volume therefore also rebuilds
            // VolumeText and saves the video config, and IsSharingComment saves the user config.
            // _kernel is still null here, so no kernel calls happen yet.
            Volume = GlobalConfig.Video.Config.Volume;
            IsGraphicOptimizeEnabled = GlobalConfig.Video.Config.EnableGraphicOptimize;
            PreviewBarHeight = GlobalConfig.Appearance.Config.PreviewBarHeight;
            IsSharingComment = GlobalConfig.User.Config.IsSharingComment;

            // "SetVideoTime" carries a time in seconds. "PlayNextItem" only goes to
            // UpdateRecentPlay, which records or drops the history entry without moving to another
            // item.
            EventHub.RegisterEventHandler<float>("SetVideoTime",SetVideoTimeHandler);
            EventHub.RegisterEventHandler<object>("PlayNextItem", UpdateRecentPlay);
        }

        #region 属性变更

        /// <summary>
        /// Replaced from the user config in the constructor, so this default only lasts until then.
        /// </summary>
        private bool _isSharingComment = true;

        public bool IsSharingComment
        {
            get { return _isSharingComment; }
            // Every assignment writes the value to the user config and saves it, even when the
            // value does not change.
            set
            {
                _isSharingComment = value;
                OnPropertyChanged("IsSharingComment");
                GlobalConfig.User.Config.IsSharingComment = value;
                GlobalConfig.User.Save();
            }
        }

        private bool _isAppletExpanding;

        /// <summary>
        /// 小程序是否展开
        /// </summary>
        public bool IsAppletExpanding
        {
            get
            {
                return _isAppletExpanding;
            }
            set
            {
                _isAppletExpanding = value;
                OnPropertyChanged("IsAppletExpanding");
            }
        }

        private bool _isGraphicOptimizeEnabled;

        /// <summary>
        /// 是否开启画面优化，关闭以提高画质
        /// </summary>
        public bool IsGraphicOptimizeEnabled
        {
            get
            {
                return _isGraphicOptimizeEnabled;
            }
            // The config value is updated but not saved here. The kernel is only switched when one
            // exists, which is why InitAndLoadMedia assigns this property to itself after a load.
            set
            {
                _isGraphicOptimizeEnabled = value;
                OnPropertyChanged("IsGraphicOptimizeEnabled");
                GlobalConfig.Video.Config.EnableGraphicOptimize = _isGraphicOptimizeEnabled;
                if (_kernel == null) return;
                _kernel.SwitchGraphicOptimize(_isGraphicOptimizeEnabled);
            }
        }

        #endregion

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Detaches the handlers the constructor attached to the config objects and the item
            // collection, so those objects no longer reference this instance.
            GlobalConfig.CommentAppearance.Saved -= CommentAppearance_Saved;
            GlobalConfig.Appearance.Saved -= Appearance_Saved;
            Context.VisualItemCollection.VisualDmItemsChanged -= VisualItemCollection_VisualDmItemsChanged;
        }

        /// <summary>
        /// 还原进度条的时间显示
        /// </summary>
        /// <param name="parameter"></param>
        public void RestoreCurrentTime(object parameter)
        {
            // Position is a 0..1 fraction of VideoDuration in milliseconds. For example, 0.25 ×
            // 1,200,000 ms gives 300,000 ms, shown as "00:05:00". This puts back the real time
            // after SeekProgress wrote a preview time into CurrentTimeText.
            if (_kernel == null) return;
            if (_kernel.VideoDuration <= 0) return;
            //实时更新时间
            float timenow = _kernel.Position * _kernel.VideoDuration;
            if (!float.IsNaN(timenow))
            {
                CurrentTimeText = TimeSpan.FromMilliseconds(timenow).ToString("c");
            }
        }

        #region 事件方法

        /// <summary>
        /// 播放状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Kernel_StateChanged(object sender, Zensatec.Player.MediaStateChangedEventArgs args)
        {
            // The status is copied into a local before the lambdas are queued. Playing starts the
            // overlay. Every other status (paused, opening, buffering, stopped and so on) pauses
            // it, so comments only move while the video is actually playing.
            MediaStatus status = args.NewStatus;
            Console.WriteLine(status.ToString());
            if (status == MediaStatus.Playing)
            {
                DispatchHelper.BeginInvoke(() =>
                {
                    CurrentState = MediaStatus.Playing;
                    Story.Begin();
                });
            }
            else
            {
                DispatchHelper.BeginInvoke(() =>
                {
                    CurrentState = status;
                    Story.Pause();
                });
            }
        }

        /// <summary>
        /// 播放总时长改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Kernel_DurationChanged(object sender, Zensatec.Player.MediaDurationChangedEventArgs args)
        {
            // If TimeSpan.FromMilliseconds throws (for example, a value outside TimeSpan's range),
            // the total falls back to zero. The "c" format gives text such as "00:23:40.5000000"
            // for 1,420,500 ms.
            TimeSpan newTime;
            try
            {
                newTime = TimeSpan.FromMilliseconds(args.NewDuration);
            }
            catch
            {
                newTime = new TimeSpan(0, 0, 0);
            }
            DispatchHelper.BeginInvoke(()=>TotalTimeText = newTime.ToString("c"));
        }

        /// <summary>
        /// 播放结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void Kernel_MediaEnded(object sender, EventArgs args)
        {
            // The history is updated first, while the kernel still reports its end position. At
            // the end that position is usually above 0.9, so the entry is removed. The overlay and
            // display are then reset before moving on, on the UI thread.
            await UpdateRecentPlay();
            DispatchHelper.Invoke(() =>
            {
                ActualStart();
                PlayNextItem(null);
            });
        }

        /// <summary>
        /// 播放时长改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Kernel_TimeChanged(object sender, Zensatec.Player.MediaPlayerTimeChangedEventArgs args)
        {
            // A scheduler exists only for Uri loads. In that case a kernel time above 1000 ms is
            // trusted and pushed into the scheduler. At or below 1000 ms, the scheduler's own
            // elapsed time is used instead, so a NewTime of 500 keeps whatever time the scheduler
            // holds.
            if (_scheduler != null)
            {
                if (args.NewTime > 1000)
                {
                    this._position = TimeSpan.FromMilliseconds(args.NewTime);
                    _scheduler.SetElapsedTime(args.NewTime);
                }
                else
                {
                    this._position = TimeSpan.FromMilliseconds(_scheduler.GetElapsedTime());
                }
                // Story.CurrentTime is set directly on the kernel's event thread, in seconds. Only
                // the text update is sent to the UI thread.
                Story.CurrentTime = (float)_position.TotalSeconds;
                DispatchHelper.BeginInvoke(() =>
                {
                    // The lambda reads the _position field when the dispatcher runs it, so it
                    // shows the latest time rather than the time at the moment of queuing.
                    CurrentTimeText = _position.ToString("c");
                });
            }
            else
            {
                // Local-file branch. The conversion is guarded the same way as in
                // Kernel_DurationChanged, and a failure shows zero.
                try
                {
                    this._position = TimeSpan.FromMilliseconds(args.NewTime);
                }
                catch
                {
                    this._position = new TimeSpan(0,0,0);
                }
                Story.CurrentTime = (float)_position.TotalSeconds;
                DispatchHelper.BeginInvoke(() =>
                {
                    // While IsSeekMode is on, the time text is left alone so the preview time
                    // shown during seeking is not overwritten. The total time is refreshed on
                    // every tick regardless.
                    if (!IsSeekMode)
                    {
                        CurrentTimeText = _position.ToString("c");
                    }
                    TotalTimeText = TimeSpan.FromMilliseconds(_kernel.VideoDuration).ToString("c");
                });
            }
        }

        /// <summary>
        /// 播放位置改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Kernel_PositionChanged(object sender, Zensatec.Player.MediaPlayerPositionChangedEventArgs args)
        {
            // The kernel's fraction is clamped to 0..1 before it reaches the progress bar; for
            // example, 1.02 becomes 1.
            float newPosition = args.NewPosition;
            if (newPosition > 1) newPosition = 1;
            if (newPosition < 0) newPosition = 0;
            DispatchHelper.BeginInvoke(() =>
            {
                Progress = newPosition;
            });
        }

        /// <summary>
        /// 跳转视频时间
        /// </summary>
        /// <param name="time"></param>
        private async Task SetVideoTimeHandler(float time)
        {
            if (_kernel == null) return;
            long totalLength = _kernel.VideoDuration;
            // With no duration known yet there is no fraction to seek to.
            if (totalLength <= 0) return;
            // Seconds are converted to milliseconds, capped at the duration, then turned into a
            // fraction. For example, 90 s on a 1,200,000 ms video gives 90,000 / 1,200,000 =
            // 0.075, and 2,000 s gives 1.
            float newPosition = Math.Min((time*1000), totalLength) / totalLength;
            Seek(newPosition);
        }

        /// <summary>
        /// 更新最近播放记录
        /// </summary>
        private Task UpdateRecentPlay(object parameter = null)
        {
            //如果存在文件，通知上层显示最近播放内容
            if (Context.GetLoadType() == LoadType.CurrentLocalFile && _kernel != null)
            {
                // An entry is kept only between 10% and 90% of the video, and it stores the time
                // in _position. Near the start or end (for example, a position of 0.95) the entry
                // is removed. Other load types, or no kernel, return an already completed task.
                if (_kernel.Position > 0.1 && _kernel.Position < 0.9)
                    return RecentPlayManager.AddRecentPlay(Context.CurrentFile, _position);
                return RecentPlayManager.RemoveRecentPlay(Context.CurrentFile);
            }
            return TaskEx.FromResult(0);
        }

        /// <summary>
        /// 播放下一个
        /// </summary>
        /// <param name="parameter"></param>
        private async void PlayNextItem(object parameter)
        {
            // Only local files use the playlist. The history is saved before the next path is
            // requested.
            if (Context.GetLoadType() == LoadType.CurrentLocalFile)
            {
                await UpdateRecentPlay();
                string nextItem = await PlayListManager.GetNextItem(Context.CurrentFile.FilePath);
                // A blank result, or one equal to the current path, leaves playback unchanged, so
                // a one-item list does not reload its only file.
                if (!String.IsNullOrWhiteSpace(nextItem) && nextItem != Context.CurrentFile.FilePath)
                {
                    FrameHelperManager.LoadFile.Invoke(nextItem);
                }
            }
        }


        /// <summary>
        /// 播放上一个
        /// </summary>
        /// <param name="parameter"></param>
        private async void PlayPreviousItem(object parameter)
        {
            if (Context.GetLoadType() == LoadType.CurrentLocalFile)
            {
                await UpdateRecentPlay();
                string previousItem = await PlayListManager.GetPreviousItem(Context.CurrentFile.FilePath);
                // Any non-blank previous path is loaded through the same LoadFile delegate the
                // other playlist paths use.
                if (!String.IsNullOrWhiteSpace(previousItem))
                {
                    FrameHelperManager.LoadFile.Invoke(previousItem);
                }
            }
        }

        /// <summary>
        /// 前进
        /// </summary>
        /// <param name="largeForward"></param>
        private void Forward(bool largeForward = false)
        {
            // The step in milliseconds is converted to a fraction of the duration. For example,
            // 5,000 ms on 1,200,000 ms adds about 0.00417. With a zero duration the position is
            // unchanged, and the code still seeks to the current position.
            if (_kernel == null) return;
            float rate = _kernel.Position;
            int ms = largeForward ? GlobalConfig.ShortcutKey.Config.LargeForwardMilliseconds : GlobalConfig.ShortcutKey.Config.ForwardMilliseconds;
            var totalLength = _kernel.VideoDuration;
            if (totalLength != 0)
            {
                rate += (float)ms / totalLength;
            }
            if (rate > 1) rate = 1;
            Seek(rate);
        }

        /// <summary>
        /// Canvas发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VisualItemCollection_VisualDmItemsChanged(object sender, DmItemChangedEventArgs e)
        {
            // Only Add and Remove are mirrored into the overlay. Reset, Replace and Move actions
            // are ignored here.
            if (e.Action == NotifyCollectionChangedAction.Add)
                Story.AddItems(e.NewAddedDmItems);
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                Story.RemoveItems(e.RemovedDmItems);
            }
        }

        /// <summary>
        /// 媒体播放
        /// </summary>
        private void ActualStart()
        {
            // Called at the start of every load and when a video ends. It blanks the progress and
            // time texts before new values arrive.
            Logger.Info("进入播放状态");
            Progress = 0;
            CurrentTimeText = "";
            TotalTimeText = "";
            if (Context.CurrentMatch != null)
            {
                // The episode title is appended with one space only when it is not blank. For
                // example, "Show" and "Ep 3" give "Show Ep 3", while "Show" with a blank episode
                // title stays "Show".
                CurrentMatchName = Context.CurrentMatch.AnimeTitle + (string.IsNullOrWhiteSpace(Context.CurrentMatch.EpisodeTitle) ? "" : " " + Context.CurrentMatch.EpisodeTitle);
            }
            else
            {
                CurrentMatchName = Context.CurrentFile == null ? "" : Path.GetFileNameWithoutExtension(Context.CurrentFile.FilePath);
            }

            // Removes the previous kernel's element so that AfterStreamCreated can add the new one
            // without stacking video surfaces.
            _videoContainer.Children.Clear();
            Story.Clean();
        }

        #endregion

        #region 配置属性变更

        /// <summary>
        /// 弹幕样式更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommentAppearance_Saved(object sender, ConfigurationRefreshedEventArgs<CommentAppearanceSettings> e)
        {
            // Lets the overlay pick up the newly saved comment appearance settings.
            Story.RefreshTextEffect();
        }

        /// <summary>
        /// 外观属性变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Appearance_Saved(object sender, ConfigurationRefreshedEventArgs<AppearanceSettings> args)
        {
            // Only the preview bar height is taken from the saved appearance settings.
            PreviewBarHeight = GlobalConfig.Appearance.Config.PreviewBarHeight;
        }
        #endregion
        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitializeCommand()
        {
            // RelayCommand takes an object-parameter delegate. The method groups Play, Pause,
            // Rewind and Forward therefore bind to the object overloads, which forward to the
            // parameterless or bool versions.
            InitCommand = new RelayCommand(InitAndLoadMedia);
            PlayCommand = new RelayCommand(Play);
            PauseCommand = new RelayCommand(Pause);
            RewindCommand = new RelayCommand(Rewind);
            LargeRewindCommand = new RelayCommand(LargeRewind);
            ForwardCommand = new RelayCommand(Forward);
            LargeForwardCommand = new RelayCommand(LargeForward);
            SeekCommand = new RelayCommand(Seek);
            SendCommentCommand = new RelayCommand(SendComment);
            ResizeCommand = new RelayCommand(Resize);
            RestoreCurrentTimeCommand = new RelayCommand(RestoreCurrentTime);
            SeekProgressCommand = new RelayCommand(SeekProgress);
            ChangeAspectRatioCommand = new RelayCommand(ChangeAspectRatio);
            ShiftCommentsCommand = new RelayCommand(ShiftComments);
            ShiftSubtitleCommand = new RelayCommand(ShiftSubtitle);
            SetPlaybackRateCommand = new RelayCommand(SetPlaybackRate);
            ShareScreenCommand = new RelayCommand(ShareScreen);
            SwitchSharingCommentCommand = new RelayCommand(SwitchSharingComment);
            PlayPreviousItemCommand = new RelayCommand(PlayPreviousItem);
            PlayNextItemCommand = new RelayCommand(PlayNextItem);
            SwitchAudioTrackCommand = new RelayCommand(SwitchAudioTrack);
            ShowSwitchSubtitleWindowCommand = new RelayCommand(ShowSwitchSubtitleWindow);
        }

        /// <summary>
        /// Opens the subtitle list as a modal dialog. The kernel's track is changed only if the
        /// chosen index differs from the current one, and the notice is queued before the switch
        /// because loading can take time.
        /// </summary>
        private void ShowSwitchSubtitleWindow(object parameter)
        {
            if (_kernel == null) return;
            List<TrackInfo> subtitles = _kernel.GetSubtitleList();
            int selectedIndex = _kernel.SubtitleIndex;
            var newWindow = new SwitchSubtitleWindow(subtitles, selectedIndex);
            newWindow.ShowDialogEx();
            if(_kernel.SubtitleIndex != newWindow.SelectedSubtitleIndex){
                EventHub.Enqueue("ShowNotify", "正在加载字幕，可能需要花费一些时间");
                _kernel.SubtitleIndex = newWindow.SelectedSubtitleIndex;
            }
        }

        /// <summary>
        /// 平移弹幕时间
        /// </summary>
        /// <param name="parameter"></param>
        private void ShiftComments(object parameter)
        {
            // The parameter is a shift delta. Any value within ±0.01 resets the shift to zero;
            // otherwise deltas accumulate, so +0.5 applied twice gives 1.0.
            float shift = float.Parse(parameter.ToString());
            if (Math.Abs(shift) < 0.01f)
            {
                Story.ShiftTime = 0f;
            }
            else
            {
                Story.ShiftTime += shift;
            }
            // Seeking the overlay to the current time applies the new shift straight away instead
            // of waiting for the next seek.
            Story.Seek(_position);
            if (Math.Abs(Story.ShiftTime) < 0.01f)
            {
                EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(21416));
                return;
            }
            // One of three notices is chosen by the sign of the total shift, and a negative shift
            // is shown as its absolute value.
            if (Story.ShiftTime > 0f)
            {
                EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(21432) + Story.ShiftTime + StringResources.StringLookup.GetString(21444));
                return;
            }
            EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(21454) + Math.Abs(Story.ShiftTime) + StringResources.StringLookup.GetString(21444));
        }

        /// <summary>
        /// 平移字幕时间
        /// </summary>
        /// <param name="parameter"></param>
        private void ShiftSubtitle(object parameter)
        {
            // Follows the same pattern as ShiftComments, but on the kernel's subtitle delay. A
            // value near zero resets the delay; otherwise it adds to the current delay.
            if (parameter == null || _kernel == null) return;
            double shift = double.Parse(parameter.ToString());
            if (Math.Abs(shift) < 0.01)
            {
                _kernel.SubtitleDelay = 0;
            }
            else
            {
                _kernel.SubtitleDelay += shift;
            }
            if (Math.Abs(_kernel.SubtitleDelay) < 0.01)
            {
                EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(21466));
                return;
            }
            if (_kernel.SubtitleDelay > 0)
            {
                EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(21482) + _kernel.SubtitleDelay + StringResources.StringLookup.GetString(21444));
                return;
            }
            EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(21494) + Math.Abs(_kernel.SubtitleDelay) + StringResources.StringLookup.GetString(21444));
        }

        /// <summary>
        /// 改变画面比例
        /// </summary>
        /// <param name="parameter"></param>
        private void ChangeAspectRatio(object parameter)
        {
            if (parameter == null || _kernel == null) return;
            // A ratio near zero means "reset": the video's own width/height is used, so 1920×1080
            // gives about 1.778. Any other value is passed through as given.
            double ratio = double.Parse(parameter.ToString());
            if (Math.Abs(ratio) < 0.001)
            {
                System.Drawing.Size videoSize = _kernel.VideoSize;
                _kernel.SetAspectRatio((double)videoSize.Width / videoSize.Height);
                return;
            }
            _kernel.SetAspectRatio(ratio);
        }

        /// <summary>
        /// 改变播放速度
        /// </summary>
        /// <param name="parameter"></param>
        private void SetPlaybackRate(object parameter)
        {
            // The parameter is a delta, not an absolute rate. For example, +0.25 from 1.0 gives
            // 1.25, and a value near zero restores 1.0.
            if (parameter == null || _kernel == null) return;
            float rate = float.Parse(parameter.ToString());
            if (Math.Abs(rate) < 0.001)
            {
                _kernel.PlaybackRate = 1f;
            }
            else
            {
                _kernel.PlaybackRate += rate;
            }
            EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(21506) + string.Format(StringResources.StringLookup.GetString(21522), _kernel.PlaybackRate));
        }

        /// <summary>
        /// 进度条预览时间
        /// </summary>
        /// <param name="parameter"></param>
        private void SeekProgress(object parameter)
        {
            // The parameter's sign picks the mode. A non-negative value is a hover preview written
            // into CurrentTimeText, which RestoreCurrentTime later undoes.
            if (_kernel == null) return;
            if (_kernel.VideoDuration <= 0) return;
            double progress = (double)parameter;
            if (progress >= 0)
            {
                double time = _kernel.VideoDuration * progress;
                CurrentTimeText = TimeSpan.FromMilliseconds(time).ToString("c");
                return;
            }
            // A negative value carries the target fraction as its absolute value. With a 1,200,000
            // ms video at position 0.25, −0.5 gives a target of 600,000 ms (00:10:00) and an
            // offset of +300,000 ms (00:05:00). A negative offset picks the other prefix, and the
            // "c" format prints it with a leading minus.
            double targetTime = _kernel.VideoDuration * Math.Abs(progress);
            double offset = _kernel.VideoDuration * (Math.Abs(progress) - _kernel.Position);
            string message = (offset >= 0
                ? StringResources.StringLookup.GetString(21538) + TimeSpan.FromMilliseconds(offset).ToString("c")
                : StringResources.StringLookup.GetString(2944) + TimeSpan.FromMilliseconds(offset).ToString("c"))
                + StringResources.StringLookup.GetString(21544) + TimeSpan.FromMilliseconds(targetTime).ToString("c");
            EventHub.Enqueue("ShowNotify", message);
        }

        /// <summary>
        /// 初始化并加载视频
        /// </summary>
        /// <param name="parameter"></param>
        private async void InitAndLoadMedia(object parameter = null)
        {
            // && binds tighter than ||. So the method returns when a load is already running, or
            // when there is neither a file with a path nor a Uri.
            if (_isLoadingProcess || (Context.CurrentFile == null || Context.CurrentFile.FilePath == null) && Context.CurrentUri == null) return;
            _isLoadingProcess = true;
            Logger.Info("加载视频");
            try
            {
                // The order matters. ActualStart empties the container, PrepareKernel assigns
                // _kernel and hooks its events, and only then can AfterStreamCreated add the
                // kernel's element and LoadComments fill the overlay.
                ActualStart();
                PrepareKernel();
                AfterStreamCreated();
                LoadComments();
                Logger.Info("正在创建新的视频流，衣服:" + AppDomain.CurrentDomain.BaseDirectory);

                // The process working directory is switched to the application base directory
                // before playback starts. This affects every relative path the process resolves
                // afterwards.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Logger.Info("环境目录设置成功");
                _kernel.Play();
                //等待视频真正开始播放
                bool result = await WaitForStartPlay();
                // False means the kernel reached Error, Ended or Stopped. In that case no
                // scheduler is created and the aspect ratio and settings are not applied.
                if (result)
                {
                    CreateScheduler();
                    System.Drawing.Size newVideoSize = _kernel.VideoSize;
                    Logger.Info("视频宽高信息:" + newVideoSize);
                    // The aspect ratio is forced to the video's own width/height once the real
                    // size is known.
                    _kernel.SetAspectRatio((double)newVideoSize.Width / newVideoSize.Height);
                    await EventHub.Enqueue("VideoSizeChanged", newVideoSize);
                    //传入参数以触发更新
                    Volume = Volume;
                    // As with Volume, the self-assignment sends the stored value to the kernel
                    // that now exists. The Volume setter also saves the video config again.
                    IsGraphicOptimizeEnabled = IsGraphicOptimizeEnabled;
                    Logger.Info("正在获取并加载弹幕");
                    // Story.Begin runs on a thread-pool thread, not on the UI thread.
                    await TaskEx.Run(new Action(BeforeStreamStarted));
                }
            }
            catch (Exception err)
            {
                // Any exception during loading shows this dialog and then shuts the application
                // down with exit code 0.
                ModernDialog.ShowMessage("载入视频时发生错误：" + Environment.NewLine+"可能是由于这一个视频文件已经损坏。程序即将退出。", "发生错误", MessageBoxButton.OK);
                Logger.Error(err, "播放视频", "启动视频播放线程的过程中发生了一个异常。", 163);
                Application.Current.Shutdown(0);
            }
            finally
            {
                _isLoadingProcess = false;
            }
        }

        /// <summary>
        /// Checks the kernel status every 500 ms. It returns true on Playing and false on Error,
        /// Ended or Stopped, and keeps waiting for any other status.
        /// </summary>
        private async Task<bool> WaitForStartPlay()
        {
            while (_kernel.Status != MediaStatus.Playing)
            {
                if (_kernel.Status == MediaStatus.Error || _kernel.Status == MediaStatus.Ended || _kernel.Status == MediaStatus.Stopped)
                {
                    return false;
                }
                await TaskEx.Delay(TimeSpan.FromMilliseconds(500));
            }
            return true;
        }

        private void CreateScheduler()
        {
            // The previous scheduler is disposed first. Only TV loads get a new one, so for local
            // files _scheduler stays null and Kernel_TimeChanged takes its plain branch.
            if (_scheduler != null)
            {
                _scheduler.Dispose();
                _scheduler = null;
            }
            if (Context.GetLoadType() == LoadType.Uri)
            {
                _scheduler = new DanmakuScheduler(CommentManager, Context, TvManager);
            }
        }

        /// <summary>
        /// Run through TaskEx.Run from InitAndLoadMedia, so the overlay starts from a worker
        /// thread.
        /// </summary>
        private void BeforeStreamStarted()
        {
            Story.Begin();
        }

        private void AfterStreamCreated()
        {
            // The kernel's element is placed in the container right after ActualStart cleared it,
            // with a Z index of 1.
            FrameworkElement element = _kernel.GetUiElement();
            _videoContainer.Children.Add(element);
            Panel.SetZIndex(element, 1);
        }

        /// <summary>
        /// Fills the overlay in this order: the items already in the shared collection, then the
        /// system tips, then the ad texts.
        /// </summary>
        private void LoadComments()
        {
            Logger.Info("清理弹幕");
            //清理弹幕
            Story.Clean();
            Story.AddItems(Context.VisualItemCollection.VisualDmItems);
            Story.AddItems(_commentHelper.CreateSystemTips());
            Story.AddItems(_commentHelper.CreateAdTexts());
        }

        private void PrepareKernel()
        {
            Logger.Info("开始准备视频");
            // Event handlers are attached before InitAndLoadMedia calls Play, so the first state
            // and time events are not missed.
            _kernel = Context.PlayerKernel;
            // The kernel's maximum surface size is capped at the primary screen size in WPF
            // device-independent units, truncated to int.
            _kernel.InitializeParameter.maxSurfaceWidth = (int)SystemParameters.PrimaryScreenWidth;
            _kernel.InitializeParameter.maxSurfaceHeight = (int)SystemParameters.PrimaryScreenHeight;
            _kernel.Volume = Volume;
            _kernel.PlayerPositionChanged += Kernel_PositionChanged;
            _kernel.TimeChanged += Kernel_TimeChanged;
            _kernel.MediaEnded += Kernel_MediaEnded;
            _kernel.DurationChanged += Kernel_DurationChanged;
            _kernel.StateChanged += Kernel_StateChanged;
        }

        #region PlayerCommand

        /// <summary>
        /// These wrappers adapt the command parameter to the playback methods and ignore the
        /// parameter itself.
        /// </summary>
        private void Play(object parameter)
        {
            Play();
        }

        private void Pause(object parameter)
        {
            Pause();
        }

        private void Rewind(object parameter)
        {
            Rewind();
        }

        private void LargeRewind(object parameter)
        {
            Rewind(true);
        }

        private void Forward(object parameter)
        {
            Forward();
        }

        private void LargeForward(object parameter)
        {
            Forward(true);
        }

        /// <summary>
        /// Silently does nothing when the kernel cannot seek. Callers such as Forward, Rewind and
        /// SetVideoTimeHandler clamp the fraction; this method does not.
        /// </summary>
        private void Seek(object parameter)
        {
            if (_kernel == null || !_kernel.Seekable) return;
            double progress = Convert.ToDouble(parameter);
            _kernel.Position = float.Parse(progress.ToString());
            // Progress is set immediately instead of waiting for Kernel_PositionChanged. The
            // overlay seeks to fraction × duration; for example, 0.5 × 1,200,000 ms is 600,000 ms.
            Progress = progress;
            TimeSpan time = TimeSpan.FromMilliseconds(progress * _kernel.VideoDuration);
            Story.Seek(time);
            Logger.Info(StringResources.StringLookup.GetString(21558) + time);
        }

        private async void SendComment(object comment)
        {
            Logger.Info(StringResources.StringLookup.GetString(31780));
            // Sending is refused while a previous send is still in its cooldown, when there is no
            // kernel, when the kernel is stopped, ended or in error, or when the text is blank.
            if (IsSending) return;
            if (_kernel == null) return;
            if (_kernel.Status == MediaStatus.Stopped || _kernel.Status == MediaStatus.Ended ||
                _kernel.Status == MediaStatus.Error) return;
            if (string.IsNullOrWhiteSpace((string)comment)) return;

            if (Context.CurrentMatch == null)
            {
                Logger.Info("需要匹配视频以发送弹幕");
                var msgResult =
                    ModernDialog.ShowMessage("需要先匹配视频才能发送弹幕。" + Environment.NewLine + "是否打开弹幕匹配窗口？", "提示", MessageBoxButton.OKCancel);
                if (msgResult == true)
                {
                    var vm = new ChooseMatchWindowViewModel(null, Context.CurrentFile, false);
                    var newWindow = new ChooseMatchWindow(vm);
                    newWindow.ShowDialogEx();
                    Context.CurrentMatch = vm.Result;
                }
            }

            string content = comment.ToString();
            content=content.Trim();


            IsSending = true;
            Logger.Info("开始发送弹幕");
            // The current playback time in seconds is captured before the item is built.
            float nowTime = (float)_position.TotalSeconds;
            // The item's time starts at the overlay's current time plus one second, so the local
            // copy added below shows one second ahead. The time is then replaced with the captured
            // playback time before the item is sent.
            DmItem item = new DmItem()
            {
                ID = -1,
                Color = GlobalConfig.CommentAppearance.Config.DefaultSendingColor,
                Message = content,
                Mode = TextMode.Normal,
                Pool = 0,
                Provider = "ZensaTecMobile",
                Size = 25,
                Time = Story.CurrentTime + 1,
                Timestamp = 0,
                UserID = UserManager.Status.LoginStatus != LoginStatus.LoggedIn ? "*" : UserManager.Status.UserId.ToString()
            };
            VisualDmItem newDmItem=null;
            // Only local files add the comment to the overlay and the shared collection right
            // away.
            if (Context.GetLoadType() == LoadType.CurrentLocalFile)
            {
                newDmItem = Story.AddComment(item);
                Context.VisualItemCollection.AddVisualDmItems(new[] { newDmItem });
            }
            item.Time = nowTime;
            await CommentManager.SendComment(item);
            await EventHub.Enqueue("ShowNotify", "弹幕发送成功，远程弹幕服务器收到弹幕后可能还需要一段时间才会生效");
            // IsSending stays true for five seconds after a send, which acts as the cooldown
            // checked at the top. The input box is cleared only after that wait.
            await TaskEx.Delay(TimeSpan.FromSeconds(5));
            IsSending = false;
            InputingComment = "";

        }

        private void Resize(object parameter)
        {
            // The parameter is unboxed as a System.Windows.Size, so any other type throws.
            Size size = (Size)parameter;
            Story.Resize(size.Width, size.Height);
        }

        private void ShareScreen(object parameter)
        {
            // Queues an event whose name comes from the string resources, carrying the current
            // full-screen flag.
            EventHub.Enqueue(StringResources.StringLookup.GetString(10822), IsInFullScreen);
        }

        private void SwitchSharingComment(object parameter)
        {
            // Toggling goes through the property, so the new value is saved to the user config
            // before the notice is queued.
            IsSharingComment = !IsSharingComment;
            EventHub.Enqueue("ShowNotify", (IsSharingComment ? "" : StringResources.StringLookup.GetString(22414)) + StringResources.StringLookup.GetString(22420));
        }

        private void SwitchAudioTrack(object parameter)
        {
            if (_kernel != null)
            {
                // The notice below is queued even when there is no kernel to switch.
                _kernel.SwitchAudioTrack();
            }
            EventHub.Enqueue("ShowNotify", StringResources.StringLookup.GetString(22442));
        }

        #endregion
        #region 属性

        private double _progress;

        /// <summary>
        /// A 0..1 fraction of the video. Kernel_PositionChanged sets it after clamping, and Seek
        /// sets it directly.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        private string _currentTimeText = "";

        public string CurrentTimeText
        {
            get { return _currentTimeText; }
            set
            {
                _currentTimeText = value;
                OnPropertyChanged("CurrentTimeText");
            }
        }

        private string _totalTimeText = "";

        public string TotalTimeText
        {
            get { return _totalTimeText; }
            set
            {
                _totalTimeText = value;
                OnPropertyChanged("TotalTimeText");
            }
        }

        private string _currentMatchName;

        public string CurrentMatchName
        {
            get { return _currentMatchName; }
            set
            {
                _currentMatchName = value;
                OnPropertyChanged("CurrentMatchName");
            }
        }

        private int _volume;

        public int Volume
        {
            get { return _volume; }
            // Every assignment also saves the video config and replaces VolumeText with a literal
            // prefix plus the number. The resource text in the field initialiser only shows until
            // the constructor assigns Volume.
            set
            {
                _volume = value;
                OnPropertyChanged("Volume");
                if (_kernel != null)
                {
                    _kernel.Volume = _volume;
                }

                VolumeText = "音量：" + _volume;
                GlobalConfig.Video.Config.Volume = _volume;
                GlobalConfig.Video.Save();
            }
        }

        private string _volumeText = StringResources.StringLookup.GetString(21368);

        public string VolumeText
        {
            get { return _volumeText; }
            set
            {
                _volumeText = value;
                OnPropertyChanged("VolumeText");
            }
        }

        private double _previewBarHeight;

        public double PreviewBarHeight
        {
            get { return _previewBarHeight; }
            set
            {
                _previewBarHeight = value;
                OnPropertyChanged("PreviewBarHeight");
            }
        }

        private MediaStatus _currentState = MediaStatus.Stopped;

        public MediaStatus CurrentState
        {
            get { return _currentState; }
            // IsPlaying is derived here, so it stays true only while the state is Playing.
            set
            {
                _currentState = value;
                OnPropertyChanged("CurrentState");
                IsPlaying = _currentState == MediaStatus.Playing;
            }
        }

        private bool _isSeekMode;

        /// <summary>
        /// Only the local-file branch of Kernel_TimeChanged reads this, to hold back time text
        /// updates.
        /// </summary>
        public bool IsSeekMode
        {
            get { return _isSeekMode; }
            set
            {
                _isSeekMode = value;
                OnPropertyChanged("IsSeekMode");
            }
        }

        private bool _isSending;

        public bool IsSending
        {
            get { return _isSending; }
            set
            {
                _isSending = value;
                OnPropertyChanged("IsSending");
            }
        }

        private bool _isCommentOn = true;

        public bool IsCommentOn
        {
            get { return _isCommentOn; }
            set
            {
                _isCommentOn = value;
                OnPropertyChanged("IsCommentOn");
            }
        }

        private bool _isFilterCommentTop;

        public bool IsFilterCommentTop
        {
            get { return _isFilterCommentTop; }
            // Each of the three filter setters passes the inverse of its flag to SetTextModeFilter
            // for one text mode, over the whole shared item collection.
            set
            {
                _isFilterCommentTop = value;
                OnPropertyChanged("IsFilterCommentTop");
                FilterManager.SetTextModeFilter(Context.VisualItemCollection.VisualDmItems, TextMode.Top, !_isFilterCommentTop);
            }
        }

        private bool _isFilterCommentBottom;

        public bool IsFilterCommentBottom
        {
            get { return _isFilterCommentBottom; }
            set
            {
                _isFilterCommentBottom = value;
                OnPropertyChanged("IsFilterCommentBottom");
                FilterManager.SetTextModeFilter(Context.VisualItemCollection.VisualDmItems, TextMode.Bottom, !_isFilterCommentBottom);
            }
        }

        private bool _isFilterCommentNormal;

        public bool IsFilterCommentNormal
        {
            get { return _isFilterCommentNormal; }
            set
            {
                _isFilterCommentNormal = value;
                OnPropertyChanged("IsFilterCommentNormal");
                FilterManager.SetTextModeFilter(Context.VisualItemCollection.VisualDmItems, TextMode.Normal, !_isFilterCommentNormal);
            }
        }

        /// <summary>
        /// A plain auto property with no change notification. ShareScreen reads it.
        /// </summary>
        public bool IsInFullScreen { get; set; }

        private string _inputingComment;

        public string InputingComment
        {
            get { return _inputingComment; }
            set
            {
                _inputingComment = value;
                OnPropertyChanged("InputingComment");
            }
        }

        private bool _isPlaying;

        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                _isPlaying = value;
                OnPropertyChanged("IsPlaying");
            }
        }

        #endregion

        #region 命令实现

        #region 播放控制

        private void Play()
        {
            Logger.Info("恢复播放");
            if (_kernel == null) return;
            // A stopped kernel with a current file is restarted by reloading the whole file
            // through LoadFile rather than by calling Play. Any other status resumes in place, and
            // the overlay restarts when Kernel_StateChanged sees Playing.
            if (_kernel.Status == MediaStatus.Stopped && Context.CurrentFile != null && !string.IsNullOrWhiteSpace(Context.CurrentFile.FilePath))
            {
                if (FrameHelperManager.LoadFile != null)
                {
                    FrameHelperManager.LoadFile.Invoke(Context.CurrentFile.FilePath);
                }
            }
            else
            {
                _kernel.Play();
            }
        }

        private void Pause()
        {
            if (_kernel == null) return;
            // The overlay is paused immediately rather than waiting for the state event. Nothing
            // happens when the kernel reports that it cannot pause.
            if (_kernel.Pausable)
            {
                _kernel.Pause();
                Story.Pause();
            }
        }

        /// <summary>
        /// Works like Forward in reverse. For example, with a 5,000 ms step on 1,200,000 ms at
        /// position 0.002, the result is about −0.00217, which is clamped to 0.
        /// </summary>
        private void Rewind(bool largeRewind = false)
        {
            if (_kernel == null) return;
            float rate = _kernel.Position;
            int ms = largeRewind ? GlobalConfig.ShortcutKey.Config.LargeRewindMilliseconds : GlobalConfig.ShortcutKey.Config.RewindMilliseconds;
            var totalLength = _kernel.VideoDuration;
            if (totalLength != 0)
            {
                rate -= (float)ms / totalLength;
            }
            if (rate < 0) rate = 0;
            Seek(rate);
        }  


        #endregion

        #endregion
    }
}
