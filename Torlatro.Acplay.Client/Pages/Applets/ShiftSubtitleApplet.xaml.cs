/*
 * Code-behind for a subtitle-shift panel. Each button's click hands its CommandParameter to the
 * player view model's ShiftSubtitleCommand, so the shift amounts come from the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Applets
{
    /// <summary>
    /// Interaction logic for ShiftSubtitleApplet.xaml
    /// </summary>
    public partial class ShiftSubtitleApplet : UserControl
    {
        private readonly Torlatro.Acplay.Client.Player.IVideoPlayerViewModel _playerViewModel;

        public ShiftSubtitleApplet(Torlatro.Acplay.Client.Player.IVideoPlayerViewModel vm)
        {
            _playerViewModel = vm;
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // A hard cast, so a non-Button sender throws InvalidCastException. The parameter
            // object reaches the command unconverted.
            Button btn = (Button)sender;
            _playerViewModel.ShiftSubtitleCommand.Execute(btn.CommandParameter);
        }
    }
}
