/*
 * Edits a collection of related items that the caller owns. Rows go straight into that
 * ObservableCollection, so the caller sees them without a return value, and Done only closes. New
 * entries come from a multi-line text box with one URL per line. Only URLs that the injected
 * third-party manager maps to a provider are kept.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zensatec.ClientModel;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;

namespace Torlatro.Acplay.Client.AppWindow.ThirdParty
{
    /// <summary>
    ///     EditUrlCollectionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EditUrlCollectionWindow : InjectedModernWindow
    {
        private readonly ObservableCollection<DisplayRelatedItem> _relatedItems;

        public EditUrlCollectionWindow(ObservableCollection<DisplayRelatedItem> relatedItems)
        {
            _relatedItems = relatedItems;
            InitializeComponent();
            dataGrid.DataContext = _relatedItems;
        }

        /// <summary>
        /// Set by injection after construction. btnOk_Click needs it to resolve providers.
        /// </summary>
        [Inject]
        public IThirdPartyManager ThirdPartyManager { get; set; }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The same button both shows and hides the input panel.
            inputBorder.Visibility = inputBorder.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;
            txtInput.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            inputBorder.Visibility = Visibility.Collapsed;
            txtInput.Text = "";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Splits on the platform newline and drops empty lines. Each remaining line is used
            // unchanged as both the title and the URL.
            var urls = txtInput.Text.Split(new[] {System.Environment.NewLine}, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            urls.ForEach(url =>
            {
                var provider = ThirdPartyManager.GetProvider(url);
                // URLs with no matching provider are dropped without any message.
                if (provider != null)
                {
                    var relatedItem = new DisplayRelatedItem
                    {
                        Provider = provider.DisplayName,
                        Shift = 0,
                        Title = url,
                        Url = url,
                    };
                    // Duplicates are judged by DisplayRelatedItem's equality.
                    if (!_relatedItems.Contains(relatedItem))
                    {
                        _relatedItems.Add(relatedItem);
                    }
                }
            });
            // Reuses the cancel handler to hide the panel and clear the text once the URLs are
            // processed.
            btnCancel_Click(sender, e);
        }
    }
}
