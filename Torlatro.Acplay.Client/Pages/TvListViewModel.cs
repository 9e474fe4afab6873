/*
 * Backs a TV channel list page: it fetches channels from the injected TvManager, keeps the full
 * set in completeChannelList and shows a filtered copy in ChannelList, and starts playback of
 * either a chosen channel or a typed address. Both play paths set Context.CurrentUri and
 * CurrentMatch, reset the DanmakuScheduler performance level to 0, then pass the address string to
 * FrameHelperManager.LoadFile. Typed addresses are remembered in InputUrlCompletionCollection,
 * which is read from InputUrls.bin at construction and written back whole after each change.
 * Adding or deleting a user channel requires a logged-in user and ends with a refresh.
 */
namespace Torlatro.Acplay.Client.Pages
{
    using AppWindow;
    using AppWindow.Tv;
    using ClientLibrary.Service.Entity;
    using Torlatro.Acplay.Client.Player;
    using Zensatec.ClientModel;
    using FirstFloor.ModernUI;
    using FirstFloor.ModernUI.Presentation;
    using FirstFloor.ModernUI.Windows.Controls;
    using Injection;
    using Injection.ModernUI;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// The constructor uses none of the [Inject] properties; only the command handlers read them,
    /// so they must be set before any command runs.
    /// </summary>
    public class TvListViewModel : InjectedNotifyPropertyChanged
    {
        /// <summary>
        /// Starts true. RefreshCommandFunc sets it false while a fetch is pending and back to true
        /// in its finally block, so a failed fetch still restores it.
        /// </summary>
        private bool isIdle = true;
        private string searchText = "";
        private ObservableCollection<TvChannelItemVM> channelList = new ObservableCollection<TvChannelItemVM>();
        private string inputUrl;
        /// <summary>
        /// Replaced as a whole only after a successful fetch. It is the source that searches filter
        /// from, while ChannelList holds the subset on show.
        /// </summary>
        private List<TvChannelItemVM> completeChannelList = new List<TvChannelItemVM>();
        private ObservableCollection<string> inputUrlCompletionCollection = new ObservableCollection<string>();
        /// <summary>
        /// Built from Environment.CurrentDirectory when the view model is created, so it follows
        /// the working directory at that moment. The file holds plain text, one address per line.
        /// </summary>
        private readonly string inputUrlStoragePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + "InputUrls.bin";
        private ICommand refreshCommand;
        private ICommand searchCommand;
        private ICommand playCommand;
        private ICommand loadCommand;
        private ICommand showPrivateChannelWindowCommand;
        private ICommand deleteUrlCompletionCommand;
        private ICommand addUserChannelCommand;
        private ICommand deleteChannelCommand;
        #region 从IoC容器中注入属性
        [Inject]
        public ITvManager TvManager { get; set; }

        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        [Inject]
        public IContext Context { get; set; }

        [Inject]
        public IUserManager UserManager { get; set; }
        #endregion

        public TvListViewModel()
        {
            this.RefreshCommand = new RelayCommand(this.RefreshCommandFunc);
            this.SearchCommand = new RelayCommand(this.SearchCommandFunc);
            this.PlayCommand = new RelayCommand(this.PlayCommandFunc);
            this.LoadCommand = new RelayCommand(this.LoadFile);
            this.ShowPrivateChannelWindowCommand = new RelayCommand(this.ShowPrivateChannelWindowCommandFunc);
            this.DeleteUrlCompletionCommand = new RelayCommand(this.DeleteUrlCompletionCommandFunc);
            this.AddUserChannelCommand = new RelayCommand(this.AddUserChannelCommandFunc);
            this.DeleteChannelCommand = new RelayCommand(this.DeleteChannelCommandFunc);
            // If the file is missing, the empty collection from the field initializer stays. Lines
            // are taken as they are, so duplicates already in the file are not merged here.
            if (File.Exists(inputUrlStoragePath))
            {
                this.InputUrlCompletionCollection = new ObservableCollection<string>(File.ReadAllLines(inputUrlStoragePath));
            }
        }

        public bool IsIdle
        {
            get
            {
                return this.isIdle;
            }
            set
            {
                this.isIdle = value;
                this.OnPropertyChanged("IsIdle");
            }
        }
        /// <summary>
        /// The command properties are assigned once in the constructor. Their setters raise no
        /// change notification, so swapping a command later would not reach anything already bound
        /// to it.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return this.refreshCommand;
            }
            set
            {
                this.refreshCommand = value;
            }
        }
        public ICommand SearchCommand
        {
            get
            {
                return this.searchCommand;
            }
            set
            {
                this.searchCommand = value;
            }
        }
        public ICommand PlayCommand
        {
            get
            {
                return this.playCommand;
            }
            set
            {
                this.playCommand = value;
            }
        }
        public ICommand LoadCommand
        {
            get
            {
                return this.loadCommand;
            }
            set
            {
                this.loadCommand = value;
            }
        }
        public ICommand ShowPrivateChannelWindowCommand
        {
            get
            {
                return this.showPrivateChannelWindowCommand;
            }
            set
            {
                this.showPrivateChannelWindowCommand = value;
            }
        }
        /// <summary>
        /// 删除一个记忆地址自动完成项的命令
        /// </summary>
        public ICommand DeleteUrlCompletionCommand
        {
            get
            {
                return this.deleteUrlCompletionCommand;
            }
            set
            {
                this.deleteUrlCompletionCommand = value;
            }
        }
        /// <summary>
        /// 新建一个用户频道的命令
        /// </summary>
        public ICommand AddUserChannelCommand
        {
            get
            {
                return this.addUserChannelCommand;
            }
            set
            {
                this.addUserChannelCommand = value;
            }
        }
        public ICommand DeleteChannelCommand
        {
            get
            {
                return this.deleteChannelCommand;
            }
            set
            {
                this.deleteChannelCommand = value;
            }
        }
        public string SearchText
        {
            get
            {
                return this.searchText;
            }
            set
            {
                this.searchText = value;
                this.OnPropertyChanged("SearchText");
            }
        }
        /// <summary>
        /// The handlers Clear and Add into this same instance rather than assign a new one, so this
        /// setter's notification fires only when outside code assigns the property.
        /// </summary>
        public ObservableCollection<TvChannelItemVM> ChannelList
        {
            get
            {
                return this.channelList;
            }
            set
            {
                this.channelList = value;
                this.OnPropertyChanged("ChannelList");
            }
        }
        public string InputUrl
        {
            get
            {
                return this.inputUrl;
            }
            set
            {
                this.inputUrl = value;
                this.OnPropertyChanged("InputUrl");
            }
        }
        public ObservableCollection<string> InputUrlCompletionCollection
        {
            get
            {
                return this.inputUrlCompletionCollection;
            }
            set
            {
                this.inputUrlCompletionCollection = value;
                this.OnPropertyChanged("InputUrlCompletionCollection");
            }
        }

        /// <summary>
        /// The checks run in order: login, then parameter type, then a Yes/No confirmation that
        /// shows the channel name. Only a failure of the server delete reaches the dialog in the
        /// catch block.
        /// </summary>
        private async void DeleteChannelCommandFunc(object obj)
        {
            if (this.UserManager.Status.LoginStatus != LoginStatus.LoggedIn)
            {
                ModernDialog.ShowMessage("请先登录", "未登录", MessageBoxButton.OK);
                return;
            }
            var deleteChannel = obj as TvChannelItemVM;
            if (deleteChannel == null)
            {
                return;
            }
            // ShowMessage returns a nullable bool; ?? false treats a dialog closed without a
            // choice (null) the same as No.
            if (!(ModernDialog.ShowMessage("确认要删除这个频道吗？" + Environment.NewLine + Environment.NewLine + deleteChannel.ChannelName, "确认删除", MessageBoxButton.YesNo) ?? false))
            {
                return;
            }
            try
            {
                await this.TvManager.DeleteUserChannel(deleteChannel.ChannelId, this.UserManager.Status.UserId, this.UserManager.Status.Token);
                // RefreshCommandFunc is async void and not awaited, so this method finishes before
                // the list reloads. Refresh failures go to the log, not to this catch.
                this.RefreshCommandFunc(null);
            }
            catch (Exception exp)
            {
                ModernDialog.ShowMessage("删除频道出现错误" + Environment.NewLine + exp.ToString(), "出现错误", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The list is refreshed only when the dialog result is true. False or null leaves it as it
        /// was.
        /// </summary>
        private void AddUserChannelCommandFunc(object obj)
        {
            if (this.UserManager.Status.LoginStatus != LoginStatus.LoggedIn)
            {
                ModernDialog.ShowMessage("请先登录", "未登录", MessageBoxButton.OK);
                return;
            }
            var dialog = new AddChannelWindow();
            if (dialog.ShowDialogEx() ?? false)
            {
                this.RefreshCommandFunc(null);
            }
        }

        private void ShowPrivateChannelWindowCommandFunc(object obj)
        {
            // The dialog result is ignored and no refresh follows.
            var window = new PrivateChannelWindow();
            window.ShowDialogEx();
        }

        private async void LoadFile(object obj)
        {
            // Blank or whitespace-only input is ignored with no message.
            if (string.IsNullOrWhiteSpace(this.InputUrl))
                return;
            string tmp = this.InputUrl.Trim();
            try
            {
                if (tmp.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    throw new UriFormatException();
                }
                // Assigned only if the Uri constructor succeeds, so invalid input leaves the
                // previous CurrentUri in place.
                this.Context.CurrentUri = new Uri(tmp);
            }
            catch (UriFormatException)
            {
                ModernDialog.ShowMessage("输入的地址格式无效", "出现错误", MessageBoxButton.OK);
                return;
            }
            // 为地址自动完成添加记录
            this.MemoCompletionInput(tmp);
            // 当前匹配结果作废
            this.Context.CurrentMatch = null;
            DanmakuScheduler.SetPerformanceLevel(0);
            // Receives the trimmed string, not the Uri object. The address has already been
            // remembered, so it stays in the history even if loading fails.
            this.FrameHelperManager.LoadFile(tmp);
        }

        private void MemoCompletionInput(string inputText)
        {
            // Addresses are stored and compared as typed, since a path or query can be
            // case-sensitive.
            // 重复的地址不再添加
            if (!this.InputUrlCompletionCollection.Contains(inputText))
            {
                this.InputUrlCompletionCollection.Add(inputText);
            }
            // The whole file is rewritten on every call, even when the address was already listed.
            // New entries go to the end, so the file keeps insertion order.
            File.WriteAllLines(this.inputUrlStoragePath, this.InputUrlCompletionCollection);
        }

        private void DeleteUrlCompletionCommandFunc(object obj)
        {
            // Taken as typed, as MemoCompletionInput stores entries. Remove returns false and
            // changes nothing if the item is absent, yet the file is still rewritten.
            string urlString = obj.ToString();
            this.InputUrlCompletionCollection.Remove(urlString);
            File.WriteAllLines(this.inputUrlStoragePath, this.InputUrlCompletionCollection);
        }

        /// <summary>
        /// Unlike LoadFile, this uses the channel's stored Address untrimmed and without the space
        /// check. It sets CurrentMatch from the channel instead of clearing it, and adds nothing to
        /// the address history.
        /// </summary>
        private void PlayCommandFunc(object parameter)
        {
            var tvitem = parameter as TvChannelItemVM;
            if (tvitem == null)
            {
                return;
            }
            this.Context.CurrentUri = new Uri(tvitem.Address);
            this.Context.CurrentMatch = tvitem.ToMatchResult();
            DanmakuScheduler.SetPerformanceLevel(0);
            FrameHelperManager.LoadFile(tvitem.Address);
        }

        private void SearchCommandFunc(object obj)
        {
            // Filters from completeChannelList, not from ChannelList, so widening the search
            // brings back channels that an earlier search hid. Before the first successful refresh
            // completeChannelList is empty, so the search finds nothing. The match uses
            // TvChannelItemVM.ToString(), so what is searchable depends on that override.
            this.ChannelList.Clear();
            // An empty SearchText matches every item, because IndexOf with an empty string returns
            // 0. That restores the full list.
            this.completeChannelList.Where(
                a => a.ToString().IndexOf(this.SearchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList<TvChannelItemVM>()
                .ForEach(this.ChannelList.Add);
        }

        /// <summary>
        /// ChannelList is cleared only after the fetch succeeds, so a failed fetch leaves the old
        /// list on show. A successful one shows every channel even when SearchText is not empty,
        /// until the next search.
        /// </summary>
        private async void RefreshCommandFunc(object obj)
        {
            this.IsIdle = false;
            try
            {
                TvChannelList tvch = await this.TvManager.GetChannelList();
                // Each item gets IsMyChannel from the login state at this moment. Logging in or
                // out later does not update existing items until the next refresh.
                this.completeChannelList = new List<TvChannelItemVM>(tvch.ChannelList.Select(a => this.ToTvItem(a)));
                this.ChannelList.Clear();
                this.completeChannelList.ForEach(this.ChannelList.Add);
            }
            catch (Exception exp)
            {
                Torlatro.Log.Logger.Warning(exp);
            }
            finally
            {
                this.IsIdle = true;
            }
        }

        private TvChannelItemVM ToTvItem(TvChannelItem channel)
        {
            var item =  new TvChannelItemVM(channel);
            // The login check comes first, so a UserId left in Status after logout cannot mark
            // channels as the user's own. An item is marked only when the user is logged in and
            // its UserId matches.
            item.IsMyChannel = this.UserManager.Status.LoginStatus == LoginStatus.LoggedIn &&
                this.UserManager.Status.UserId == item.UserId;
            return item;
        }
    }
}
