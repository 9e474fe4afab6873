/*
 * Code-behind for a comment-shift panel. Each button's click hands its CommandParameter to the
 * player view model's ShiftCommentsCommand, so the shift amounts come from the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Applets
{
    /// <summary>
    /// Interaction logic for ShiftCommentApplet.xaml
    /// </summary>
    public partial class ShiftCommentApplet : UserControl
    {
        private readonly Torlatro.Acplay.Client.Player.IVideoPlayerViewModel _playerViewModel;

        public ShiftCommentApplet(Torlatro.Acplay.Client.Player.IVideoPlayerViewModel vm)
        {
            _playerViewModel = vm;
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // A hard cast, so a non-Button sender throws InvalidCastException. Unlike the
            // playback-rate applet, the parameter is passed on as-is rather than turned into a
            // string.
            Button btn = (Button)sender;
            _playerViewModel.ShiftCommentsCommand.Execute(btn.CommandParameter);
        }
    }
}
