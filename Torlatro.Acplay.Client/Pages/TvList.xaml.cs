/*
 * Code-behind for a channel list view that wires buttons and a search box to commands on its view
 * model. At runtime it creates the view model, runs an initial refresh and groups the channel
 * list's default view by BaseSource through a converter. Handlers pass each button's
 * CommandParameter to the matching command.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Torlatro.Injection.ModernUI;

namespace Torlatro.Acplay.Client.Pages
{
    /// <summary>
    /// TvList.xaml 的交互逻辑
    /// </summary>
    public partial class TvList : InjectedUserControl
    {
        #region Constructors (1)

        public TvList()
        {
            InitializeComponent();
            // Skipped in the designer, so design mode creates no view model, refresh or grouping.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var vm = new TvListViewModel();
                DataContext = vm;
                vm.RefreshCommand.Execute(null);
                // The default view is the one shared by bindings to ChannelList, so grouping added
                // here shows in the bound list.
                var view = CollectionViewSource.GetDefaultView(vm.ChannelList);
                view.GroupDescriptions.Add(new PropertyGroupDescription(
                    "BaseSource", new Torlatro.Acplay.Client.Pages.Converter.BooleanToTextConverter()));
            }
        }

        #endregion Constructors

        #region Event Handlers (5)
        private void LoadTvChannel(object sender, RoutedEventArgs e)
        {
            ((TvListViewModel)DataContext).LoadCommand.Execute(
                ((Button)sender).CommandParameter);
        }

        /// <summary>
        /// Every keystroke stores the term and runs the search.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The watermark stays visible while the text is empty or only whitespace.
            SearchWatermarkTextBlock.Visibility = string.IsNullOrWhiteSpace(txtSearch.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
            ((TvListViewModel)DataContext).SearchText = txtSearch.Text;
            ((TvListViewModel)DataContext).SearchCommand.Execute(null);
        }

        private void txtSearch_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves focus to btnLoad, then runs its command with its own parameter, as a
            // click would.
            if (e.IsUp && e.Key == System.Windows.Input.Key.Enter)
            {
                btnLoad.Focus();
                btnLoad.Command.Execute(btnLoad.CommandParameter);
            }
        }

        private void modernButton1_Click(object sender, RoutedEventArgs e)
        {
            ((TvListViewModel)DataContext).AddUserChannelCommand.Execute(((Button)sender).CommandParameter);
        }

        /// <summary>
        /// Reloads the list through the same command the constructor runs at start-up.
        /// </summary>
        private void modernButton2_Click(object sender, RoutedEventArgs e)
        {
            ((TvListViewModel)DataContext).RefreshCommand.Execute(((Button)sender).CommandParameter);
        }
        #endregion Event Handlers

    }
}
