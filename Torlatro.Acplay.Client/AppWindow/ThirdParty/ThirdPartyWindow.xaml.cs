/*
 * Code-behind for the search window. It binds to a view model, hands it a way to close the window,
 * and forwards row button clicks and the Enter key to the view model's commands. It also keeps the
 * manual-input tab header and the confirm button in step with the URL list, and toggles watermark
 * text on two text boxes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torlatro.Injection.ModernUI;

namespace Torlatro.Acplay.Client.AppWindow.ThirdParty
{
    /// <summary>
    ///     ThirdPartyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ThirdPartyWindow : InjectedModernWindow
    {
        private readonly ThirdPartyWindowViewModel _viewModel;

        public ThirdPartyWindow(ThirdPartyWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            // In the designer the view model wiring is skipped, so only the XAML renders.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            viewModel.CloseAction = Close;
            DataContext = viewModel;
            // Header and button state are updated only when the URL list changes. Example: three
            // URLs append "(3)" to the header and enable confirm, while zero restores the plain
            // header and disables it.
            _viewModel.UrlList.CollectionChanged += (a, b) =>
            {
                tabItemInput.Header = _viewModel.UrlList.Count == 0 ? "手动输入" : $"手动输入 ({_viewModel.UrlList.Count})";
                btnConfirm.IsEnabled = _viewModel.UrlList.Count > 0;
            };
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void searchBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a result row, so its DataContext is that row's
            // DisplaySearchResult. Any other context is ignored.
            var toBeAdded = (sender as Button)?.DataContext as DisplaySearchResult;
            if (toBeAdded != null)
            {
                _viewModel.AddToListCommand.Execute(toBeAdded);
            }
        }

        private void mergeBtn_Click(object sender, RoutedEventArgs e)
        {
            var toBeMerged = (sender as Button)?.DataContext as DisplaySearchResult;
            if (toBeMerged != null)
            {
                _viewModel.ShowCollectionCommand.Execute(toBeMerged);
            }
        }

        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Focus moves to the search button before the search command runs with the raw
                // text.
                btnSearch.Focus();
                _viewModel.SearchCommand.Execute(searchTextBox.Text);
            }
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text still counts as empty and shows the watermark.
            textWatermark.Visibility = string.IsNullOrWhiteSpace(searchTextBox.Text)
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        private void searchTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            searchTextBox.Focus();
        }

        private void txtInputUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            AddUrlWaterMaskTextBlock.Visibility = string.IsNullOrWhiteSpace(txtInputUrl.Text)
                ? Visibility.Visible
                : Visibility.Hidden;
        }
    }
}
