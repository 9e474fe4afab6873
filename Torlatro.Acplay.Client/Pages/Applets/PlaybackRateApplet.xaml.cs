/*
 * Code-behind for a playback-rate panel. Each button's CommandParameter is converted to a string
 * and passed to the player view model's SetPlaybackRateCommand, so the rate values themselves come
 * from the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Applets
{
    /// <summary>
    /// Interaction logic for PlaybackRateApplet.xaml
    /// </summary>
    public partial class PlaybackRateApplet : UserControl
    {
        private readonly Torlatro.Acplay.Client.Player.IVideoPlayerViewModel _playerViewModel;

        /// <summary>
        /// The view model is stored before InitializeComponent builds the XAML.
        /// </summary>
        public PlaybackRateApplet(Torlatro.Acplay.Client.Player.IVideoPlayerViewModel vm)
        {
            _playerViewModel = vm;
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The sender must be a Button with a non-null CommandParameter. Otherwise `as` yields
            // null, or ToString is called on null, and the handler throws NullReferenceException.
            Button btn = sender as Button;
            string rateString = btn.CommandParameter.ToString();

            _playerViewModel.SetPlaybackRateCommand.Execute(rateString);
        }
    }
}
