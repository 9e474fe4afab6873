/*
 * Shows a working copy of the current context's visual comment items in a list and lets the user
 * copy, delete or block the senders of selected comments, add comments from a third-party window,
 * edit related-comment links and re-run matching. OnNavigatedTo builds the copy and subscribes to
 * filter and item-change events, and OnNavigatingFrom unsubscribes. The two must pair up, since
 * each extra subscription makes the handlers run once more per event. Incremental adds and
 * removals are mirrored into the copy, while filter changes, resets and a new match replace it
 * through the CommentDataCollection setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Torlatro.DmEngine;
using Torlatro.Acplay;
using Zensatec.Player;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Windows.Navigation;
using Zensatec.Configuration;
using Zensatec.ClientModel;
using Torlatro.Injection;
using Zensatec.Cache.Accessor;
using Torlatro.Injection.ModernUI;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Acplay.Client.AppWindow;
using Torlatro.Acplay.Client.Model;
using Torlatro.Acplay.Client.Model.Implementation;
using Torlatro.Log;

namespace Torlatro.Acplay.Client.Pages.Comments
{
    /// <summary>
    /// Interaction logic for CommentList.xaml
    /// </summary>
    public partial class CommentList : InjectedUserControl, IContent
    {
        public CommentList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigning makes the new collection the DataContext and rewrites the count text. Add and
        /// Remove on the current collection change neither, so after incremental updates the count
        /// text stays as it was at the last assignment.
        /// </summary>
        protected ObservableCollection<VisualDmItem> CommentDataCollection
        {
            get
            {
                return m_commentDataCollection;
            }
            set
            {
                m_commentDataCollection = value;
                this.DataContext = m_commentDataCollection;

                ChangeTextTips();
            }
        }

        [Inject]
        public IFilterManager FilterManager { get; set; }
        [Inject]
        public IContext CurrentContext { get; set; }
        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }
        [Inject]
        public IRelatedCacheAccessor RelatedCacheAccessor { get; set; }
        [Inject]
        public IMatchManager MatchManager { get; set; }

        /// <summary>
        /// Backing store for CommentDataCollection; it stays null until OnNavigatedTo first assigns
        /// it.
        /// </summary>
        private ObservableCollection<VisualDmItem> m_commentDataCollection;
        /// <summary>
        /// Rebuilds the whole copy through the dispatcher, because the setter touches DataContext
        /// and textTips, which belong to the UI thread.
        /// </summary>
        void FilterManager_FilterChanged(object sender, EventArgs e)
        {
            DispatchHelper.Invoke(new Action(() =>
            {
                CommentDataCollection = new ObservableCollection<VisualDmItem>(CurrentContext.VisualItemCollection.VisualDmItems);
            }));
        }

        private async void btnOption_Click(object sender, RoutedEventArgs e)
        {
            // The third-party window gets the file path only when the current load type is a local
            // file; otherwise it gets an empty string.
            var vm = new Torlatro.Acplay.Client.AppWindow.ThirdParty.ThirdPartyWindowViewModel(CurrentContext.CurrentMatch, CurrentContext.GetLoadType() == LoadType.CurrentLocalFile ? CurrentContext.CurrentFile.FilePath : "");
            var dlg = new Torlatro.Acplay.Client.AppWindow.ThirdParty.ThirdPartyWindow(vm);
            dlg.ShowDialogEx();
            // When the window returns no items (null or empty), nothing is added or saved.
            // Otherwise the items are added, the filter is reapplied and saved, and then the
            // comment appearance settings are saved.
            if (vm.DmItems != null && vm.DmItems.Count > 0)
            {
                CurrentContext.VisualItemCollection.AddDmItems(vm.DmItems);
                await FilterManager.ApplyFilterAndSave(CurrentContext.VisualItemCollection.VisualDmItems);

                GlobalConfig.CommentAppearance.Save();
            }
        }

        private async void btnRelate_Click(object sender, RoutedEventArgs e)
        {
            // Related entries are looked up by the current file, so the click does nothing without
            // a current file that has a non-blank path.
            if (CurrentContext.CurrentFile != null && !string.IsNullOrWhiteSpace(CurrentContext.CurrentFile.FilePath))
            {
                var relateds = await RelatedCacheAccessor.FindRelatedByFileInfo(CurrentContext.CurrentFile);
                if (!relateds.Any())
                {
                    ModernDialog.ShowMessage("当前弹幕文件尚未被任何其他弹幕关联过。\r\n右击弹幕播放器可添加关联弹幕。", "当前无关联弹幕", MessageBoxButton.OK);
                }
                else
                {
                    // The first callback adds a link and the second removes one. Each builds the
                    // entity for the current file and blocks on the task with Wait, so the
                    // callback returns only after the cache call finishes. Removing also
                    // down-votes the link for the current match's episode when a match exists.
                    var w = new CollectionEditWindow(relateds, (a) =>
                    {
                        var relatedItem = (RelatedItem)a;
                        RelatedCacheAccessor.AddRelated(relatedItem.ToRelatedEntity(CurrentContext.CurrentFile)).Wait();
                    }, (a) =>
                    {
                        var relatedItem = (RelatedItem)a;
                        RelatedCacheAccessor.RemoveRelated(relatedItem.ToRelatedEntity(CurrentContext.CurrentFile)).Wait();
                        if (CurrentContext.CurrentMatch != null)
                            MatchManager.DownVoteRelated(CurrentContext.CurrentMatch.EpisodeId, relatedItem.Url);
                    },
                    "当前弹幕已经过以下关联项目关联",
                    "在下表中选择要取消关联的项目并确认。",
                    "项目名", //collection名
                    "关联信", //下表第一项
                    "弹幕URL"  //下表第二项
                    );
                    w.ShowDialogEx();
                }
            }
        }

        private void menuItem2_Click(object sender, RoutedEventArgs e)
        {
            if (lsvComment.SelectedItems.Count == 0)
                return;
            // Aggregate without a seed throws on an empty sequence, which the count check above
            // rules out. Two messages "a" and "b" give "a" + Environment.NewLine + "b".
            string copyString = lsvComment.SelectedItems.Cast<VisualDmItem>().Select(a => a.Message).Aggregate((a, b) => a + Environment.NewLine + b);
            // Clipboard access can fail when another process holds the clipboard; the failure is
            // logged as a warning and nothing is copied.
            try
            {
                Clipboard.SetText(copyString, TextDataFormat.UnicodeText);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "拷贝弹幕失败", "CommentList.menuItem2_Click");
            }
        }

        private async void menuItem3_Click(object sender, RoutedEventArgs e)
        {
            if (lsvComment.SelectedItems.Count == 0)
                return;

            // UserIDs are not de-duplicated here: two selected comments from one user give the
            // same filter text. The Contains check with FilterItemComparer decides whether such a
            // repeat is added.
            var list = lsvComment.SelectedItems.Cast<VisualDmItem>().Select(a => a.UserID).ToList();

            list.ForEach(a =>
            {
                // The filter text has the form "user:" followed by the id and the space that
                // VisualDmItem.ToString() puts after it, for example "user:123 ", and is matched
                // literally rather than as a regex, so it names that user alone (not "user:1234").
                FilterItem item = new FilterItem()
                {
                    FilterString = "user:" + a + " ",
                    IsRegex = false,
                };
                if (!FilterManager.CustomFilterCollection.Contains(item, new FilterItemComparer()))
                    FilterManager.CustomFilterCollection.Add(item);
            });

            // The filter is applied and saved once, after all new user filters are in the
            // collection.
            await FilterManager.ApplyFilterAndSave(CurrentContext.VisualItemCollection.VisualDmItems);
        }

        private void menuItem1_Click(object sender, RoutedEventArgs e)
        {
            if (lsvComment.SelectedItems.Count == 0)
                return;
            // Only the context's collection is changed here. The displayed copy follows through
            // VisualDmItemsChanged when that event reports the removal.
            CurrentContext.VisualItemCollection.RemoveVisualDmItems(lsvComment.SelectedItems.Cast<VisualDmItem>());
        }

        /// <summary>
        /// Add and Remove are mirrored item by item with BeginInvoke, so they run later on the
        /// dispatcher in the order posted. Reset instead reassigns CommentDataCollection directly
        /// on the thread that raised the event. Other actions, such as Replace or Move, are
        /// ignored.
        /// </summary>
        void VisualDmItemsChanged(object sender, DmItemChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                DispatchHelper.BeginInvoke(new Action(() =>
                {
                    e.NewAddedDmItems.ForEach(a => CommentDataCollection.Add(a));
                }));
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                DispatchHelper.BeginInvoke(new Action(() =>
                {
                    e.RemovedDmItems.ForEach(v => CommentDataCollection.Remove(v));
                }));
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                CommentDataCollection = new ObservableCollection<VisualDmItem>(CurrentContext.VisualItemCollection.VisualDmItems);
            }
        }

        /// <summary>
        /// Backspace and Delete remove the selected items. Passing null for the event args works
        /// because menuItem1_Click never reads them.
        /// </summary>
        private void lsvComment_KeyUp(object sender, KeyEventArgs e)
        {
            //Backspace,Delete
            if (e.Key == Key.Back || e.Key == Key.Delete)
                menuItem1_Click(sender, null);
        }

        #region IContent 成员

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {

        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {

        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // The copy is built before subscribing, so the view starts from the context's current
            // items.
            CommentDataCollection = new ObservableCollection<VisualDmItem>(CurrentContext.VisualItemCollection.VisualDmItems);

            FilterManager.FilterChanged += new EventHandler(FilterManager_FilterChanged);
            CurrentContext.VisualItemCollection.VisualDmItemsChanged += new EventHandler<DmItemChangedEventArgs>(VisualDmItemsChanged);
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // A newly created delegate still removes the earlier subscription, because delegates
            // compare equal when their target and method match.
            FilterManager.FilterChanged -= new EventHandler(FilterManager_FilterChanged);
            CurrentContext.VisualItemCollection.VisualDmItemsChanged -= new EventHandler<DmItemChangedEventArgs>(VisualDmItemsChanged);
        }

        #endregion

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Matching needs a current file with a non-blank path; otherwise the click does
            // nothing.
            if (CurrentContext.CurrentFile != null && !string.IsNullOrWhiteSpace(CurrentContext.CurrentFile.FilePath))
            {
                if (CurrentContext.CurrentMatch != null)
                {
                    var msgResut = ModernDialog.ShowMessage("当前已有匹配的结果。" + Environment.NewLine + "当前匹配：" + CurrentContext.CurrentMatch.AnimeTitle + " - " + CurrentContext.CurrentMatch.EpisodeTitle + Environment.NewLine + Environment.NewLine + "如果点击确定，当前匹配将被清空，然后重新打开弹弹play匹配对话框。\r\n如果只是想重新切换匹配内容，请按Ctrl然后点击下一集/上一集。\r\n如果只是想重新进行格式化，请点击重新格式化。\r\n\r\n是否继续？", "当前已有匹配内容", MessageBoxButton.YesNo);
                    // Any result other than true, such as choosing No, returns without opening the
                    // match window and leaves the current match unchanged.
                    if (msgResut != true)
                        return;
                }

                //窗体ViewModel（MVVM：ViewModel）
                var viewModel = new Torlatro.Acplay.Client.AppWindow.ChooseMatchWindowViewModel(null, CurrentContext.CurrentFile, true);

                //窗体（MVVM：View）
                var window = new Torlatro.Acplay.Client.AppWindow.ChooseMatchWindow(viewModel);
                window.ShowDialogEx();

                // A null Result means no match was chosen, and the current match, file and list
                // stay as they were.
                if (viewModel.Result != null)
                {
                    CurrentContext.CurrentMatch = viewModel.Result;
                    // LoadFile is an optional delegate. When it is set, the file is reloaded after
                    // the new match is stored and before the list copy is rebuilt from the
                    // context.
                    if (FrameHelperManager.LoadFile != null)
                        FrameHelperManager.LoadFile(CurrentContext.CurrentFile.FilePath);
                    CommentDataCollection = new ObservableCollection<VisualDmItem>(CurrentContext.VisualItemCollection.VisualDmItems);
                }
            }
        }

        private void ChangeTextTips()
        {
            // With 5 items the text reads "当前共有5条弹幕"; with 0 items "暂无" replaces the count, giving
            // "当前共有暂无弹幕".
            textTips.Text = "当前共有" + ((CommentDataCollection.Count > 0) ? (CommentDataCollection.Count + "条")
                : "暂无")+"弹幕";
        }
    }
}
