/*
 * Lets the user enter a channel ID and token, then looks the channel up through TvManager. If the
 * channel has not ended, it stores the channel in the shared context, hands its address to
 * FrameHelperManager for loading, and closes. The Enter button and the Enter key share one
 * handler, and a progress ring shows during the lookup. Any exception from the lookup, the date
 * parsing or the URI creation is logged, and the window stays open for another try.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Log;
using FirstFloor.ModernUI.Windows.Controls;
using Zensatec.ClientModel;
using Torlatro.Injection;
using Torlatro.Acplay.Client.Localization;
using Torlatro.Injection.ModernUI;
using Torlatro.Acplay.Client.Player;

namespace Torlatro.Acplay.Client.AppWindow
{
    /// <summary>
    /// P2P 暗号输入界面
    /// </summary>
    public partial class PrivateChannelWindow : InjectedModernWindow
    {
        #region Public Properties

        [Inject]
        public IContext Context { get; set; }

        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        [Inject]
        public ITvManager TvManager { get; set; }

        #endregion

        #region Constructor

        public PrivateChannelWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods
        //Mouse Events
        private async void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            // 验证信息格式
            if (!string.IsNullOrWhiteSpace(txtChannelId.Text) && !string.IsNullOrWhiteSpace(txtToken.Text))
            {
                // 显示进度环
                progress.Visibility = Visibility.Visible;
                try
                {
                    // Both values are trimmed here and again below, so stray spaces never reach
                    // the lookup or the stored match; a blank ID or token skips everything without
                    // a message.
                    var info = await TvManager.GetChannelInfo(txtChannelId.Text.Trim(), txtToken.Text.Trim());
                    // 若开始时间早于现在则已开播，反之未开播
                    var startTime = DateTime.ParseExact(info.StartTime,
                    "yyyy-MM-dd HH:mm:ss",
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Globalization.DateTimeStyles.None);
                    // Both times must match the format exactly; any other text throws and lands in
                    // the catch below.
                    var endTime = DateTime.ParseExact(info.EndTime,
                           "yyyy-MM-dd HH:mm:ss",
                           System.Globalization.CultureInfo.CurrentCulture,
                           System.Globalization.DateTimeStyles.None);
                    // A channel that has ended only gets a message with its start and end times,
                    // and the window stays open.
                    if (DateTime.Now > endTime)
                    {
                        ModernDialog.ShowMessage(CtrlTexts.PrivateChannelOutOfDate1 + txtChannelId.Text.Trim() + 
                            CtrlTexts.PrivateChannelOutOfDate2 + Environment.NewLine + startTime + 
                            CtrlTexts.PrivateChannelOutOfDate3 + endTime + CtrlTexts.PrivateChannelOutOfDate4, CtrlTexts.Hint, System.Windows.MessageBoxButton.OK);
                    }
                    else
                    {
                        // The channel ID serves as both anime title and episode ID, with an empty
                        // episode title and zero shift.
                        Context.CurrentUri = new Uri(info.Address);
                        // 构造一个类
                        Context.CurrentMatch = new MatchResult()
                        {
                            AnimeTitle = txtChannelId.Text.Trim(),
                            EpisodeTitle = "",
                            EpisodeId = txtChannelId.Text.Trim(),
                            Shift = 0,
                            Type = TvChannelItem.TvMatchType,
                            Token = info.Token
                        };
                        Context.AdText = info.AdText;
                        // Uses performance level 1 while the channel has not started yet,
                        // otherwise the rank from the lookup.
                        DanmakuScheduler.SetPerformanceLevel(DateTime.Now < startTime ? 1 : info.Rank);
                        FrameHelperManager.LoadFile(info.Address);

                        Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, CtrlTexts.P2PGetRoomInfoError);
                }

                // Hides the ring on every path, including after a failed lookup or the out-of-date
                // message.
                progress.Visibility = Visibility.Collapsed;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // 若在text上按回车，表示提交数据
            if (!e.IsRepeat && e.Key == Key.Enter)
            {
                // Key repeats are ignored, so holding Enter sends one request, not one per repeat.
                btnEnter_Click(this, e);
            }
        }
        #endregion
    }
}
