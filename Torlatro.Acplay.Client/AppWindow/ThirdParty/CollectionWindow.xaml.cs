/*
 * Lets the user decide how several sub-results of one search become related items: keep the
 * selected one, keep all with no shift, or keep all with a shift that grows by a fixed time per
 * item. The window's only output is the caller's list, which it fills in place. The close button
 * empties that list instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zensatec.Provider;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Injection.ModernUI;

namespace Torlatro.Acplay.Client.AppWindow.ThirdParty
{
    /// <summary>
    ///     CollectionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CollectionWindow : InjectedModernWindow
    {
        private readonly List<DisplayRelatedItem> _finalRelatedItems;
        private readonly List<SearchResult> _subResults;

        /// <summary>
        /// subResults is copied with ToList, so the list box and the index lookup in
        /// ConfirmStandaloneClicked rely on the same fixed order. finalRelatedItems is the caller's
        /// list and is filled in place.
        /// </summary>
        public CollectionWindow(IEnumerable<SearchResult> subResults, List<DisplayRelatedItem> finalRelatedItems)
        {
            _finalRelatedItems = finalRelatedItems;
            _subResults = subResults.ToList();
            InitializeComponent();
            listBox.DataContext = _subResults;
            // Preselects the first result so that standalone confirmation starts with a selection.
            listBox.SelectedIndex = 0;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing empties the caller's list, including anything it held before this window
            // opened, so closing here yields no related items.
            _finalRelatedItems.Clear();
            Close();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable. If no radio button is checked, nothing is added and the
            // window stays open.
            if (rdoStandalone.IsChecked.HasValue && rdoStandalone.IsChecked.Value)
            {
                ConfirmStandaloneClicked();
            }
            else if (rdoCombine.IsChecked.HasValue && rdoCombine.IsChecked.Value)
            {
                ConfirmCombinedClicked();
            }
            else if (rdoSame.IsChecked.HasValue && rdoSame.IsChecked.Value)
            {
                ConfirmSameClicked();
            }
        }

        private void ConfirmSameClicked()
        {
            // Every sub-result is added with Shift 0, as if all share one timeline.
            _subResults.ForEach(r => _finalRelatedItems.Add(r.ToDisplayRelatedItem()));
            Close();
        }

        private void ConfirmCombinedClicked()
        {
            int hour;
            // Blank or non-numeric fields count as 0.
            if (!int.TryParse(txtHour.Text, out hour)) hour = 0;
            int min;
            if (!int.TryParse(txtMin.Text, out min)) min = 0;
            int sec;
            if (!int.TryParse(txtSec.Text, out sec)) sec = 0;
            // Example: 0 h, 24 min and 0 s give 1440, so the items get shifts 0, 1440, 2880 and so
            // on, each scaled by its position.
            int totalSeconds = hour*3600 + min*60 + sec;

            for (int i = 0; i < _subResults.Count; i++)
            {
                var newItem = _subResults[i].ToDisplayRelatedItem();
                newItem.Shift = i*totalSeconds;
                _finalRelatedItems.Add(newItem);
            }
            Close();
        }

        private void ConfirmStandaloneClicked()
        {
            // SelectedIndex is -1 when nothing is selected. The prompt leaves the window open for
            // another try.
            if (listBox.SelectedIndex < 0)
            {
                ModernDialog.ShowMessage("请选择一个搜索结果。", "", MessageBoxButton.OK);
                return;
            }
            SearchResult searchResult = _subResults[listBox.SelectedIndex];
            _finalRelatedItems.Add(searchResult.ToDisplayRelatedItem());
            Close();
        }
    }

    public static class SearchResultExtensions
    {
        /// <summary>
        /// Each converted item starts with Shift 0 and takes the provider's display name rather
        /// than the provider object.
        /// </summary>
        public static DisplayRelatedItem ToDisplayRelatedItem(this SearchResult searchResult)
        {
            return new DisplayRelatedItem
            {
                Provider = searchResult.Provider.DisplayName,
                Shift = 0,
                Title = searchResult.Title,
                Url = searchResult.Url,
            };
        }
    }
}
