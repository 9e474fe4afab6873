using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.EventService;

namespace Torlatro.Acplay.Client.Pages.Applets
{
    /// <summary>
    /// The first page of the player's side panel: opens the comment list and the other tool pages on top of it.
    /// </summary>
    public partial class HomeApplet : UserControl
    {
        private readonly Torlatro.Acplay.Client.Player.IVideoPlayerViewModel _playerViewModel;

        public HomeApplet(Torlatro.Acplay.Client.Player.IVideoPlayerViewModel vm)
        {
            _playerViewModel = vm;
            InitializeComponent();
        }

        private static void Open(string title, UserControl view)
        {
            EventBaseExtension.Invoke(new PageTabItem(title, view));
        }

        /// <summary>
        /// The comment list is a navigated page: its frame shows it while the frame is on screen, so the list
        /// follows the comments only then.
        /// </summary>
        private void CommentListButton_Click(object sender, RoutedEventArgs e)
        {
            var frame = new ModernFrame();
            frame.Loaded += (s, a) => frame.Source = new Uri("/Pages/Comments/CommentList.xaml", UriKind.Relative);
            frame.Unloaded += (s, a) => frame.Source = null;
            Open("弹幕列表", new UserControl { Content = frame });
        }

        private void ShiftCommentButton_Click(object sender, RoutedEventArgs e)
        {
            Open("弹幕时间", new ShiftCommentApplet(_playerViewModel));
        }

        private void ShiftSubtitleButton_Click(object sender, RoutedEventArgs e)
        {
            Open("字幕时间", new ShiftSubtitleApplet(_playerViewModel));
        }

        private void PlaybackRateButton_Click(object sender, RoutedEventArgs e)
        {
            Open("播放速度", new PlaybackRateApplet(_playerViewModel));
        }
    }
}
