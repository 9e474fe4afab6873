/*
 * Shows a modal progress dialog while a local file or a URI loads, and closes once the player has
 * opened the media, failed, or timed out. The constructor stores the path, picks a title by load
 * type and starts the load. StartLoading passes OnProgress and OnTotalProgress to
 * LoadManager.LoadMediaFile as callbacks for the status text and the bar, navigates the player
 * into the home frame, then awaits the polling loop before closing. Polling runs once per second
 * and counts in iceCount, which is never reset, to switch the bar to indeterminate and later show
 * a timeout or countdown text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Zensatec.Player;
using Torlatro.Acplay.Client.Localization;
using Torlatro.Acplay.Client.Player;
using Torlatro.Log;
using FirstFloor.ModernUI.Windows.Controls;
using System.Threading.Tasks;
using Zensatec.ClientModel;
using Torlatro.Injection;
using Zensatec.Configuration;
using Torlatro.Injection.ModernUI;

namespace Torlatro.Acplay.Client.AppWindow
{
    /// <summary>
    /// 加载窗口
    /// </summary>
    public partial class LoadingWindow : InjectedModernDialog
    {
        #region Private Fields 

        private string _filePath;
        /// <summary>
        /// Number of one-second polls done in WaitingForPlayerLoading; 4 turns the bar
        /// indeterminate and 6 starts the timeout handling.
        /// </summary>
        private int iceCount = 0;

        #endregion

        #region Public Properties

        [Inject]
        public ILoadManager LoadManager { get; set; }

        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        [Inject]
        public IContext CurrentContext { get; set; }

        #endregion

        #region Constructor
        public LoadingWindow(string filePath)
        {
            _filePath = filePath;
            InitializeComponent();
            Buttons = null;
            // Load types other than these two leave the title unchanged.
            if (CurrentContext.GetLoadType() == LoadType.CurrentLocalFile)
            {
                Title = CtrlTexts.StartLoadingWindowTitle + System.IO.Path.GetFileName(filePath);
            }
            else if (CurrentContext.GetLoadType() == LoadType.Uri)
            {
                Title = CtrlTexts.StartLoadingP2PWindowTitle;
            }
            StartLoading();
        }

        #endregion

        #region Event Handler
        private void OnProgress(string progress)
        {
            // 修改进度文字
            textProgress.Text = progress;
        }

        private void OnTotalProgress(int progress)
        {
            // 修改进度条
            var progressAnimationTimeline = new System.Windows.Media.Animation.DoubleAnimation(progress,
                TimeSpan.FromMilliseconds(800));
            // Animates from the bar's current value to the new one over 800 ms; a later call
            // replaces the running animation, so rapid updates glide rather than jump.
            LoadProgressBar.BeginAnimation(ProgressBar.ValueProperty, progressAnimationTimeline);
        }

        #endregion

        #region Private Methods
        private async Task StartLoading()
        {
            // 开始解析
            await LoadManager.LoadMediaFile(_filePath, OnProgress, OnTotalProgress);
            VideoPlayer.NavigateToAndStartPlaying(FrameHelperManager.HomeFrame as ModernFrame);
            // 加载结束后等待播放器加载完毕
            await WaitingForPlayerLoading();
            // Reached when the media opens, after an error status, or when the URI buffer wait
            // runs out.
            Close();
        }

        private async Task WaitingForPlayerLoading()
        {
            // 等待播放器加载
            while (CurrentContext.PlayerKernel.Status != MediaStatus.Opened)
            {
                // Error statuses end the wait right away after a message, which lets StartLoading
                // close the dialog.
                if (CurrentContext.PlayerKernel.Status == MediaStatus.CodecNotFound
                    || CurrentContext.PlayerKernel.Status == MediaStatus.HasError
                    || CurrentContext.PlayerKernel.Status == MediaStatus.NoMediaFound)
                {
                    ModernDialog.ShowMessage(CtrlTexts.ErrorOfVlc, CtrlTexts.ErrorDetail, MessageBoxButton.OK);
                    break;
                }
                await TaskEx.Delay(TimeSpan.FromMilliseconds(1000));
                iceCount++;
                // 加冰
                if (iceCount == 4)
                {
                    LoadProgressBar.IsIndeterminate = true;

                }
                // 超时了，告诉用户
                if (iceCount >= 6)
                {
                    // For a local file the timeout text is rewritten every second with no limit,
                    // so only Opened or an error status ends the loop.
                    if (CurrentContext.GetLoadType() == LoadType.CurrentLocalFile)
                    {
                        textProgress.Text = CtrlTexts.StartLoadingWindowTextProgressTimeOut + Environment.NewLine +
                                            CtrlTexts.PleaseTryAgain;
                    }
                    else
                    {
                        // With BufferWaitingTime 10, this shows 10 at iceCount 6 and drops by one
                        // per second. It shows 0 at iceCount 16, the same poll that stops the
                        // player.
                        textProgress.Text = CtrlTexts.StartLoadingP2PWindowTextProgress +
                                            (GlobalConfig.Connection.Config.BufferWaitingTime + 6 - iceCount);
                        if (iceCount == GlobalConfig.Connection.Config.BufferWaitingTime + 6)
                        {
                            // Once the buffer waiting time is over the stream is stopped and the
                            // wait ends, so StartLoading closes the dialog.
                            CurrentContext.PlayerKernel.Stop();
                            break;
                        }
                    }
                   
                }
            }
        }
        #endregion
    }
}
