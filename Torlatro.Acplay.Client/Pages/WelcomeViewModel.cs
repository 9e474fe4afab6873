/*
 * Backs the welcome page of a WPF client. It exposes bindable state for an announcement, a daily
 * tip, update status, a login tip, font availability and cached offline comments, plus commands
 * for opening files, navigating, sending comments and opening update links. The constructor wires
 * event handlers and commands and needs its injected managers already set. Initialize then runs
 * the startup checks side by side, and each check writes its result into a property that raises
 * change notification. Files reach playback through FrameHelperManager.LoadFile, which the
 * constructor points at this class's LoadFile, so the open-file dialog, Load events and other
 * callers of that delegate share one guarded loading path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Input;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using Torlatro.Acplay.Client.AppWindow;
using Torlatro.Acplay.ClientLibrary.Service;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using Zensatec.ClientModel;
using Zensatec.Cache.Accessor;
using Torlatro.EventService;
using Torlatro.EventService.Event;
using Torlatro.Log;
using Torlatro.Acplay.Client.Properties;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows;

namespace Torlatro.Acplay.Client.Pages
{
    public class WelcomeViewModel : InjectedNotifyPropertyChanged
    {

        /// <summary>
        /// Holds the full result of the last update check. It is set only when CheckProductUpdate
        /// returns a non-null result, and DownloadNewVersion and ShowChangeLog read their URLs from
        /// it.
        /// </summary>
        private CheckUpdateResult newVersionInfo;

        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }
         
        [Inject]
        public ICommentManager CommentManager { get; set; }

        [Inject]
        public IUpdateManager UpdateManager { get; set; }

        [Inject]
        public IUserManager UserManager { get; set; }

        [Inject]
        public IPlayListManager PlayListManager { get; set; }

        [Inject]
        public ICommandManager CommandManager { get; set; }

        [Inject]
        public ISendCommentCacheAccessor SendCommentCacheAccessor { get; set; }

        private bool announcementVisible;
        private String announcementText;
        private String announcementAnchorText;
        /// <summary>
        /// Starts true, so the page assumes the font exists until SearchForYaheiFont reports
        /// otherwise.
        /// </summary>
        private Boolean yaheiinstalled = true;
        private bool hasOfflineComment;
        private bool isSendingComment;
        private UpdateStatus checkUpdateStatus;
        private String newVersion;
        /// <summary>
        /// The tip shows by default, and only HideDailyTip turns it off.
        /// </summary>
        private bool dailyTipVisible = true;
        private String dailyTipText;
        /// <summary>
        /// Starts true, and loginButtonTip starts at the not-saved tip, so the page looks like the
        /// guest state until the first login status change arrives.
        /// </summary>
        private bool isNotLoggedIn = true;
        private string loginButtonTip;

        public ICommand OpenFileCommand { get; set; }

        public ICommand NavigateToLoginPageCommand { get; set; }

        public ICommand NavigateToPlayListPageCommand { get; set; }

        public ICommand HideDailyTipCommand { get; set; }

        public ILinkNavigator LinkNavigator { get; set; }

        public ICommand SendCommentCommand { get; set; }

        public ICommand DownloadNewVersionCommand { get; set; }

        public ICommand ShowChangeLogCommand { get; set; }

        /// <summary>
        /// The body reads UserManager and FrameHelperManager, so these injected properties must
        /// already be filled when it runs; otherwise the first statement throws.
        /// </summary>
        public WelcomeViewModel()
        {
            loginButtonTip = Res.计算机未保存登录信息;

#region 事件绑定

            //事件：登录状态改变
            UserManager.Status.LoginStatusChanged += OnLoginStatusChanged;

            // From here on, any call to FrameHelperManager.LoadFile runs this class's LoadFile and
            // its single-load guard; OpenFile and OnLoadEvent both go through it.
            this.FrameHelperManager.LoadFile = this.LoadFile;

            // Load events carry one or more files or URLs, and OnLoadEvent chooses between the
            // magnet path and the play list path.
            EventHub.RegisterEventHandler<LoadEvent>("Load", this.OnLoadEvent);

            //文件操作基础
            this.OpenFileCommand = new RelayCommand(this.OpenFile);

            this.NavigateToLoginPageCommand = new RelayCommand(this.NavigateToLoginPage);

            this.NavigateToPlayListPageCommand = new RelayCommand(this.NavigateToPlayListPage);

            this.HideDailyTipCommand = new RelayCommand(this.HideDailyTip);

            //发送评论
            this.SendCommentCommand = new RelayCommand(this.SendComments);

            //下载新版本
            this.DownloadNewVersionCommand = new RelayCommand(this.DownloadNewVersion);
            this.ShowChangeLogCommand = new RelayCommand(this.ShowChangeLog);

#endregion

#region 自定义链接

            // The link navigator runs the mapped command when a link with one of these acplay URIs
            // is followed, instead of navigating to it. A link must use exactly one of these three
            // URIs to reach its command.
            this.LinkNavigator = new DefaultLinkNavigator();
            this.LinkNavigator.Commands.Add(new Uri("acplay://sendcomment"), this.SendCommentCommand);
            this.LinkNavigator.Commands.Add(new Uri("acplay://downloadnewversion"), this.DownloadNewVersionCommand);
            this.LinkNavigator.Commands.Add(new Uri("acplay://changelog"), this.ShowChangeLogCommand);

#endregion

        }


        public Task Initialize()
        {
            // All six start together and run side by side; the returned task completes once every
            // one has finished, and a fault in any one faults it.
            return TaskEx.WhenAll(
                    this.InitAnnouncement(),
                    this.CheckForUpdate(),
                    this.SearchForYaheiFont(),
                    this.CheckSendCommentCacheAccessor(),
                    this.RandomDailyTip(),
                    this.CommandManager.RunCommands());
        }

        /// <summary>
        /// Picks one announcement at random and builds anchor markup from it. With no announcements
        /// the banner is hidden, and text and anchor keep their previous values.
        /// </summary>
        private async Task InitAnnouncement()
        {
            UrlAnnouncement[] result = await this.UpdateManager.GetAnnouncements();

            if (result.Any())
            {
                // Next's upper bound is exclusive, so with three announcements the index is 0, 1
                // or 2.
                var announcement = result[new Random(Environment.TickCount).Next(0, result.Length)];
                AnnouncementText = announcement.Text;
                // Href and AnchorText are put into the link markup of the page as they are, with no escaping.
                this.AnnouncementAnchorText = string.Format("[url={0}]{1}[/url]", announcement.Href, announcement.AnchorText);
                this.IsAnnouncementVisible = true;
            }
            else
                this.IsAnnouncementVisible = false;
        }

        /// <summary>
        /// Records whether the send-comment cache holds anything at startup; SendComments sets this
        /// back to false after sending.
        /// </summary>
        private async Task CheckSendCommentCacheAccessor()
        {
            this.HasOfflineComment = await this.SendCommentCacheAccessor.HasAnyCache();
        }

        private async Task OnLoadEvent(LoadEvent loadEvent)
        {
            if (loadEvent.FilesOrUrl.Any())
            {
                if (loadEvent.FilesOrUrl.Length == 1)
                {
                    String fileUri = loadEvent.FilesOrUrl[0];
                    String magnet = null;
                    // For example, the fixed prefix followed by ABC123 becomes
                    // magnet:?xt=urn:btih:abc123. The whole string is lower-cased before the
                    // prefix length is cut off, so the hash part comes out in lower case.
                    if (fileUri.StartsWith(@"http://zensatec.com/d/index.htm#"))
                        magnet = "magnet:?xt=urn:btih:" + fileUri.ToLower().Substring(@"http://zensatec.com/d/index.htm#".Length);
                    else if (fileUri.StartsWith("magnet"))
                        magnet = fileUri;
                    else if (fileUri.StartsWith("magnet:?xt=urn:btih:"))
                        magnet = fileUri;
                    // A magnet sends the user to the download page and returns without touching
                    // the play list.
                    if (magnet != null)
                    {
                        NavigationCommands.GoToPage.Execute("/Pages/Downloading.xaml", FrameHelperManager.HomeFrame);
                        // The magnet is sent twice: once now, and once more through this callback
                        // when a handler for "AddMagnetTask" registers, so the download page
                        // receives it even if it is not yet listening when GoToPage returns.
                        Action callback = () => EventHub.Enqueue("AddMagnetTask", magnet, null);
                        
                        EventHub.RegisterHandlerAvaliableCallback("AddMagnetTask", callback);
                        await EventHub.Enqueue("AddMagnetTask", magnet, null);
                        
                        return;
                    }
                }
                // Reached for several entries, or for a single entry that is not a magnet. Only
                // entries of a supported type that exist on disk are kept, and if none remain
                // nothing happens.
                String[] matched = loadEvent.FilesOrUrl.Where(IsPlayableFile).ToArray();
                if (matched.Any())
                {
                    this.PlayListManager.ResetPlayList(matched);
                    // The first kept entry loads through the shared delegate, so if a load is
                    // already in progress this call does nothing.
                    this.FrameHelperManager.LoadFile(matched[0]);
                }
            }
        }


        /// <summary>
        /// Guards against overlapping loads. A call while IsLoadingFile is set returns at once, and
        /// the flag is cleared only after ShowDialogEx on the loading window returns.
        /// </summary>
        private void LoadFile(string filePath)
        {
            if (this.FrameHelperManager.IsLoadingFile)
                return;
            this.FrameHelperManager.IsLoadingFile = true;
            Logger.Info(Res.SendingCommand + filePath);
            var lw = new LoadingWindow(filePath);
            lw.ShowDialogEx();
            this.FrameHelperManager.IsLoadingFile = false;
        }

        /// <summary>
        /// Runs from a command, hence async void. IsSendingComment stays true for the whole send,
        /// and ChooseMatch is handed over so the comment manager can ask the user to pick among
        /// MatchResult candidates for a file.
        /// </summary>
        private async void SendComments(object parameter)
        {
            this.IsSendingComment = true;
            await this.CommentManager.SendCommentsInCache(ChooseMatch);
            this.IsSendingComment = false;
            // Cleared as soon as sending finishes, without asking the cache again.
            this.HasOfflineComment = false;
        }

        private async Task CheckForUpdate()
        {
            CheckUpdateResult result = await this.UpdateManager.CheckProductUpdate(Assembly.GetExecutingAssembly().GetName().Version);
            // Compares against this assembly's version. A null result counts as no new version and
            // leaves NewVersion and newVersionInfo untouched.
            if (result != null)
            {
                if (result.HasNewVersion)
                    this.CheckUpdateStatus = UpdateStatus.HasNewVersion;
                else
                    this.CheckUpdateStatus = UpdateStatus.NoNewVersion;
                this.NewVersion = result.NewVersion.ToString();
                this.newVersionInfo = result;
            }
            else
                this.CheckUpdateStatus = UpdateStatus.NoNewVersion;
        }

        /// <summary>
        /// Relies on newVersionInfo having been set by CheckForUpdate. If the system cannot start a
        /// handler for the URL, the exception is logged as a warning and does not propagate.
        /// </summary>
        private void DownloadNewVersion(object parameter)
        {
            String downloadUrl = newVersionInfo.DownloadUrl;
            try
            {
                Process.Start(downloadUrl);
            }catch(Exception e)
            {
                Logger.Warning(e, Res.无法打开浏览器以进行下载, Res.请手动到弹弹play官网查看更新);
            }
        }

        private void ShowChangeLog(object parameter)
        {
            String wikiUrl = newVersionInfo.MainPage;
            // A main page ending in / or /Home gets a WhatsNew page for the running assembly
            // version appended; for example, .../Home becomes .../Home/WhatsNew_ followed by that
            // version. Other URLs open unchanged, and any error while starting them is ignored.
            if(wikiUrl.EndsWith("/") || wikiUrl.EndsWith("/Home"))
            {
                wikiUrl += "/WhatsNew_" + Assembly.GetExecutingAssembly().GetName().Version;
            }
            try
            {
                Process.Start(wikiUrl);
            }
            catch { }

        }

        private void OpenFile(object parameter)
        {
            var op = new Microsoft.Win32.OpenFileDialog();
            op.Filter = GetFileExtensionFilterString();
            op.Multiselect = true;
            // ShowDialog returns false or null when the dialog is cancelled, so only a confirmed
            // selection goes further.
            bool? res = op.ShowDialog();
            if (res.HasValue && res.Value)
            {
                // The play list gets every selected file before the first one loads, so the list
                // holds them while the loading dialog is open.
                PlayListManager.ResetPlayList(op.FileNames);

                if (FrameHelperManager.LoadFile != null)
                {
                    // Only the first selected file is loaded.
                    FrameHelperManager.LoadFile(op.FileName);
                }
            }
        }

        /// <summary>
        /// Builds the open-dialog filter as one label followed by a semicolon-joined pattern list.
        /// For example, extensions mp4|mkv give label|*.mp4;*.mkv, with TrimEnd removing the final
        /// semicolon.
        /// </summary>
        private static string GetFileExtensionFilterString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("支持的文件格式|");
            foreach (var ext in global::Torlatro.Acplay.Client.Properties.Resources.MediaFileExtension.Split('|'))
            {
                sb.Append("*." + ext + ";");
            }
            return sb.ToString().TrimEnd(';');
        }

        /// <summary>
        /// Property updates run through DispatchHelper.Invoke at Normal priority rather than
        /// directly on the raising thread. For Guest, a nonzero saved user id or token picks the
        /// re-login tip instead of the not-saved tip. Statuses other than Guest and LoggedIn change
        /// nothing.
        /// </summary>
        private void OnLoginStatusChanged(object sender, LoginStatusChangedEventArgs e)
        {
            DispatchHelper.Invoke(()=>{
                switch (e.NewLoginStatus)
                {
                    case LoginStatus.Guest:
                        if (Zensatec.Configuration.GlobalConfig.User.Config.UserId != 0 || Zensatec.Configuration.GlobalConfig.User.Config.Token != 0)
                            this.LoginButtonTip = Res.登录超时点击重新登录;
                        else
                            this.LoginButtonTip = Res.计算机未保存登录信息;
                        this.IsNotLoggedIn = true;
                        break;
                    case LoginStatus.LoggedIn:
                        this.LoginButtonTip = Res.已登录到弹弹play网络服务器;
                        this.IsNotLoggedIn = false;
                        break;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);

        }

        /// <summary>
        /// Both navigation commands tell the home frame to go to a fixed page path and ignore the
        /// command parameter.
        /// </summary>
        private void NavigateToLoginPage(object parameter)
        {
            NavigationCommands.GoToPage.Execute("/Pages/User/User.xaml", FrameHelperManager.HomeFrame);
        }

        private void NavigateToPlayListPage(object parameter)
        {
            NavigationCommands.GoToPage.Execute("/Pages/PlayList.xaml", FrameHelperManager.HomeFrame);
        }

        /// <summary>
        /// Splitting on both CR and LF with empty entries removed makes each nonblank line of the
        /// tip list one tip, so CRLF line ends produce no empty tips.
        /// </summary>
        private async Task RandomDailyTip()
        {
            var tipList = Resources.SystemTipList.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            this.DailyTipText = tipList[new Random(Environment.TickCount).Next(0, tipList.Length)];
        }

        private async Task SearchForYaheiFont()
        {
            // Looks for the named family among the installed system fonts; the result goes to
            // YaHeiInstalled for binding.
            if (System.Windows.Media.Fonts.SystemFontFamilies.Contains(new System.Windows.Media.FontFamily("微软雅黑")))
            {
                Logger.Info("运行环境已安装微软雅黑字体");
                this.YaHeiInstalled = true;
            }
            else
            {
                Logger.Info("运行环境未安装微软雅黑字体");
                this.YaHeiInstalled = false;
            }
        }

        /// <summary>
        /// Each setter from here down raises change notification every time it is set, even when
        /// the value has not changed.
        /// </summary>
        public bool IsAnnouncementVisible
        {
            get { return announcementVisible; }
            set { this.announcementVisible = value; OnPropertyChanged("IsAnnouncementVisible"); }
        }
        public String AnnouncementText
        {
            get { return announcementText; }
            set { this.announcementText = value; OnPropertyChanged("AnnouncementText"); }
        }        
        
        public string AnnouncementAnchorText
        {
            get { return this.announcementAnchorText; }
            set { this.announcementAnchorText = value; OnPropertyChanged("AnnouncementAnchorText"); }
        }

        public Boolean YaHeiInstalled
        {
            get { return yaheiinstalled; }
            set { this.yaheiinstalled = value; OnPropertyChanged("YaHeiInstalled"); }
        }

        public Boolean HasOfflineComment
        {
            get { return hasOfflineComment; }
            set { this.hasOfflineComment = value; OnPropertyChanged("HasOfflineComment"); }
        }

        public Boolean IsSendingComment
        {
            get { return isSendingComment; }
            set { this.isSendingComment = value; OnPropertyChanged("IsSendingComment"); }
        }

        public UpdateStatus CheckUpdateStatus
        {
            get { return checkUpdateStatus; }
            set { this.checkUpdateStatus = value; OnPropertyChanged("CheckUpdateStatus"); }
        }

        public string NewVersion
        {
            get { return this.newVersion; }
            set { this.newVersion = value; OnPropertyChanged("NewVersion"); }
        }


        public bool DailyTipVisible
        {
            get { return this.dailyTipVisible; }
            set { this.dailyTipVisible = value; this.OnPropertyChanged("DailyTipVisible"); }
        }

        public String DailyTipText
        {
            get { return this.dailyTipText; }
            set { this.dailyTipText = value; this.OnPropertyChanged("DailyTipText"); }
        }

        public bool IsNotLoggedIn
        {
            get { return this.isNotLoggedIn; }
            set { this.isNotLoggedIn = value; this.OnPropertyChanged("IsNotLoggedIn"); }
        }


        public string LoginButtonTip
        {
            get { return this.loginButtonTip; }
            set { this.loginButtonTip = value; OnPropertyChanged("LoginButtonTip"); }
        }

        private void HideDailyTip(object parameter)
        {
            this.DailyTipVisible = false;
        }

        /// <summary>
        /// A path counts as playable only if its type is supported and the file exists on disk, so
        /// URLs and missing paths are dropped.
        /// </summary>
        private bool IsPlayableFile(string filePath)
        {
            return FrameHelperManager.IsMediaFileSupported(filePath) && File.Exists(filePath);
        }

        /// <summary>
        /// Uses no instance state. It shows the chooser through DispatchHelper.Invoke and then
        /// returns vm.Result, the choice recorded by the chooser's view model, passing it back as
        /// is.
        /// </summary>
        private static MatchResult ChooseMatch(MatchResult[] matches, string s)
        {
            var vm = new ChooseMatchWindowViewModel(matches.ToList(), new FileInformation { FilePath = s }, false);
            DispatchHelper.Invoke(() => new ChooseMatchWindow(vm).ShowDialogEx(), System.Windows.Threading.DispatcherPriority.Normal);
            return vm.Result;
        }
    }
}
