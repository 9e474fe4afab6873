/*
 * Shows a subtitle track picker and hands the chosen track's Id back through SelectedSubtitleIndex
 * once the window closes. The constructor preselects the current track. The Switch button, a
 * double-click on the list and Escape each close the window, and only the first two can change the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zensatec.Player;
using FirstFloor.ModernUI.Windows.Controls;

// ReSharper disable once CheckNamespace
namespace Torlatro.Acplay.Client.AppWindow
{
    public partial class SwitchSubtitleWindow
    {
        public SwitchSubtitleWindow(List<TrackInfo> trackInfos, int selectedIndex)
        {
            InitializeComponent();
            // With an empty list the picker is left unfilled, and the result stays at the
            // passed-in value.
            if (trackInfos.Count > 0)
            {
                SubtitleList.Items.Clear();
                SubtitleList.ItemsSource = trackInfos.ToList();
                // selectedIndex holds a track Id, not a list position, and IndexOf turns the
                // matching track into a row number. First throws if no track has that Id.
                SubtitleList.SelectedIndex = trackInfos.IndexOf(trackInfos.First(t => t.Id == selectedIndex));
                SubtitleList.Focus();
            }
            // Set up front so that closing without choosing (for example with Escape) returns the
            // original Id unchanged.
            SelectedSubtitleIndex = selectedIndex;
        }   
        
        private void SwitchButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The result is overwritten only when a TrackInfo row is actually selected. Otherwise
            // the window closes keeping the earlier value.
            if (SubtitleList.SelectedItem is TrackInfo track)
                SelectedSubtitleIndex = track.Id;
            Close();
        }

        public int SelectedSubtitleIndex { get; set; }
        
        private void SubtitleList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking goes through the same path as the Switch button.
            SwitchButton_OnClick(sender, e);
        }

        private void SwitchSubtitleWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Repeats from a held-down key are ignored.
            if (e.Key == Key.Escape && !e.IsRepeat)
                Close();
        }
    }
}
