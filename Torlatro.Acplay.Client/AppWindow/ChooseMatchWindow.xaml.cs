/*
 * Lets the user search for a match and pick one, with all state in the view model passed to the
 * constructor and kept as DataContext, which every handler reads back. Searches run through
 * SearchCommand, from the search button after the episode choice is applied, or from Enter in the
 * search box. Selecting an episode in the tree fills SelectedResult.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torlatro.Acplay.Client.AppWindow
{
    /// <summary>
    /// ChooseMatchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChooseMatchWindow : ModernWindow
    {
        public ChooseMatchWindow(ChooseMatchWindowViewModel viewModel)
        {
            InitializeComponent();
            // Lets the view model close this window without holding a reference to it.
            viewModel.CloseWindowAction = new Action(this.Close);
            this.DataContext = viewModel;
        }

        private void FilterButton_Click( object sender, RoutedEventArgs e )
        {
            // Late-bound: ConfirmCommand is resolved at run time and throws if the DataContext
            // lacks it. A button whose item is not a MatchResult passes null.
            dynamic dataContext = this.DataContext;
            dataContext.ConfirmCommand.Execute( (sender as ModernButton).DataContext as MatchResult );
        }

        private void TxtSearch_KeyUp( object sender, KeyEventArgs e )
        {
            // Enter runs SearchCommand directly and skips the episode-choice handling in
            // btnSearch_Click.
            if( e.Key== Key.Enter )
            {
                btnSearch.Focus();
                ( this.DataContext as ChooseMatchWindowViewModel ).SearchCommand.Execute( null );
            }
        }

        private void btnSearch_Click( object sender, RoutedEventArgs e )
        {
            ChooseMatchWindowViewModel vm = (ChooseMatchWindowViewModel)this.DataContext;
            #region Get Episode Name
            // IsChecked is a nullable bool, so only an explicit true picks a branch.
            if ( RadioNone.IsChecked==true )
            {
                vm.EpisodeName = "";
            }
            else if( rdoAnime.IsChecked == true )
            {

                // Accepts a number or a hyphenated range, such as "12" or "3-5". Input like "3-"
                // or "ep3" shows the prompt and returns before any search runs.
                if( string.IsNullOrWhiteSpace( txtEp.Text ) || !System.Text.RegularExpressions.Regex.IsMatch( txtEp.Text, @"^\d+(\-\d+)?$" ) )
                {
                    ModernDialog.ShowMessage( "请输入剧集编号", "", MessageBoxButton.OK );
                    return;
                }
            }
            else if( rdoMovie.IsChecked == true )
            {
                vm.EpisodeName = "电影";
            }
            #endregion

            vm.SearchCommand.Execute( null );

        }

        private void SearchTreeView_SelectedItemChanged( object sender, RoutedPropertyChangedEventArgs<object> e )
        {
            ChooseMatchWindowViewModel vm = (ChooseMatchWindowViewModel)this.DataContext;
            if( e.NewValue is EpisodeViewItem )
            {
                var episodeItem = e.NewValue as EpisodeViewItem;
                // A newly picked episode starts with Shift 0, and its numeric Id is stored as
                // text.
                vm.SelectedResult = new MatchResult() { AnimeTitle = episodeItem.AnimeTitle, EpisodeId = episodeItem.Id.ToString(), EpisodeTitle = episodeItem.Title, Shift = 0, Type = episodeItem.AnimeType };
            }
            else
            {
                // Any other node, or no selection, clears SelectedResult.
                vm.SelectedResult = null;
            }
        }
    }
}
