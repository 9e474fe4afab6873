/*
 * Backs the user page. It mirrors the user manager's login status into three flags, loads the
 * profile image, and loads the play history for a chosen period. It also exposes commands for
 * login, OAuth login, log-off, back navigation and refreshing. The constructor reads the current
 * status and subscribes to status changes; each change updates the flags through the dispatcher,
 * reloads or clears the history and refetches the icon. RefreshPeriod shares the period field with
 * ChangePlayHistoryPeriodCommand, and fetched history passes through ToDisplayItems before it
 * replaces PlayHistories.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Zensatec.ClientModel;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Log;
using System.Windows.Media.Imaging;

namespace Torlatro.Acplay.Client.Pages.User
{
    public class UserViewModel : InjectedNotifyPropertyChanged
    {
        /// <summary>
        /// Selected history window: 1 means the last seven days and any other value is read as
        /// months back. The default of 1 matches the initial periodText label.
        /// </summary>
        private int period = 1;
        private string userName = "";
        private bool isLoggedIn;
        private bool isLoggingIn;
        private bool isLoggedOut;
        private ObservableCollection<PlayHistoryAnimeDisplayItem> playHistories = new ObservableCollection<PlayHistoryAnimeDisplayItem>();
        /// <summary>
        /// The placeholder icon shown until a profile image loads and whenever the user is a guest.
        /// </summary>
        private BitmapImage logoIcon= new BitmapImage(new Uri("pack://application:,,,/Icons/Empty.png"));
        private bool isPlayHistoryRefreshing;
        private string periodText = "最近7天";
        [Inject]
        public IUserManager UserManager { get; set; }
        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        public UserViewModel()
        {
            // UserManager must already be assigned when the constructor body runs, because these
            // lines and the subscription below read it at once.
            IsLoggedIn = UserManager.Status.LoginStatus == LoginStatus.LoggedIn;
            IsLoggingIn = UserManager.Status.LoginStatus == LoginStatus.Logging;
            IsLoggedOut = UserManager.Status.LoginStatus == LoginStatus.Guest;
            UserManager.Status.LoginStatusChanged += OnLoginStatusChanged;

            if (UserManager.Status.LoginStatus == LoginStatus.LoggedIn)
            {
                UserName = UserManager.Status.ScreenName;
                // Loads the icon here because a user who is already logged in raises no
                // status-change event to trigger it.
                FetchUserProfileImage(LoginStatus.LoggedIn);
            }
            TryLoginCommand = new RelayCommand(async (a) =>
            {
                await UserManager.TryLogin();
            });
            NavigateBackCommand = new RelayCommand((a) =>
            {
                NavigationCommands.BrowseBack.Execute(null, FrameHelperManager.HomeFrame);
            });
            LogOffCommand = new RelayCommand((a) =>
            {
                var result = ModernDialog.ShowMessage("你确定要注销当前用户吗?", "注销用户", MessageBoxButton.YesNo);
                // ShowMessage returns a nullable bool, so log-off happens only on an explicit Yes
                // and not on a closed dialog.
                if (result.HasValue && result.Value)
                {
                    UserManager.LogOff();
                }
            });
            LoginQQCommand = new RelayCommand((a) =>
            {
                DoOAuthLogin(OAuthType.Local);
            });
            LoginWeiboCommand = new RelayCommand((a) =>
            {
                DoOAuthLogin(OAuthType.SinaWeibo);
            });
            RefreshPlayHistoryCommand = new RelayCommand(async (a) =>
            {
                await RefreshPeriod();
            });
            // The parameter is the OAuthType that the clicked menu item carries.
            LoginOAuthCommand = new RelayCommand((a) => DoOAuthLogin((OAuthType)a));
            ChangePlayHistoryPeriodCommand = new RelayCommand(async (a) =>
            {
                // The command parameter must format as an integer, or int.Parse throws inside the
                // handler. For example, "3" gives period 3, a three-month window and the
                // three-month label.
                period = int.Parse(a.ToString());
                switch (period)
                {
                    case 1:
                        PeriodText = "最近7天";
                        break;
                    case 3:
                        PeriodText = "最近3个月";
                        break;
                    case 6:
                        PeriodText = "最近6个月";
                        break;
                    // Any value other than 1, 3 or 6 gets a label built from the number.
                    default:
                        PeriodText = "最近" + period + "天";
                        break;
                }

                await RefreshPeriod();
            });

            // Not awaited, so the constructor returns while the fetch is pending; RefreshPeriod
            // does nothing unless the user is logged in.
            RefreshPeriod();
        }

        ~UserViewModel()
        {
            // Detaches the handler that the constructor attached to the shared status object.
            UserManager.Status.LoginStatusChanged -= OnLoginStatusChanged;
        }

        void OnLoginStatusChanged(object sender, LoginStatusChangedEventArgs e)
        {
            // The flag and history updates are dispatched because the status event may be raised
            // off the UI thread.
            DispatchHelper.Invoke(async () =>
            {
                IsLoggedIn = e.NewLoginStatus == LoginStatus.LoggedIn;
                IsLoggingIn = e.NewLoginStatus == LoginStatus.Logging;
                // This reads the manager's current status rather than e.NewLoginStatus, so it
                // reflects whatever the status is when the dispatcher runs this.
                IsLoggedOut = UserManager.Status.LoginStatus == LoginStatus.Guest;
                UserName = UserManager.Status.ScreenName;
                // Logging in reloads the history, logging out replaces it with an empty
                // collection, and the Logging state leaves the current list shown.
                if (e.NewLoginStatus == LoginStatus.LoggedIn)
                {
                    await RefreshPeriod();
                }
                else if (e.NewLoginStatus == LoginStatus.Guest)
                {
                    PlayHistories = new ObservableCollection<PlayHistoryAnimeDisplayItem>();
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
            // Runs outside the dispatched block; FetchUserProfileImage dispatches its own icon
            // updates, and for the Logging status it changes nothing.
            FetchUserProfileImage(e.NewLoginStatus);
        }

        public BitmapImage LogoIcon
        {
            get
            {
                return logoIcon;
            }
            set
            {
                logoIcon = value;
                OnPropertyChanged("LogoIcon");
            }
        }
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }
        public bool IsLoggedIn
        {
            get
            {
                return isLoggedIn;
            }
            set
            {
                isLoggedIn = value;
                OnPropertyChanged("IsLoggedIn");
            }
        }
        public bool IsLoggingIn
        {
            get
            {
                return isLoggingIn;
            }
            set
            {
                isLoggingIn = value;
                OnPropertyChanged("IsLoggingIn");
            }
        }
        public bool IsLoggedOut
        {
            get
            {
                return isLoggedOut;
            }
            set
            {
                isLoggedOut = value;
                OnPropertyChanged("IsLoggedOut");
            }
        }
        public bool IsPlayHistoryRefreshing
        {
            get
            {
                return isPlayHistoryRefreshing;
            }
            set
            {
                isPlayHistoryRefreshing = value;
                OnPropertyChanged("IsPlayHistoryRefreshing");
            }
        }

        public string PeriodText
        {
            get
            {
                return periodText;
            }
            set
            {
                periodText = value;
                OnPropertyChanged("PeriodText");
            }
        }

        async Task RefreshPeriod()
        {
            // The IsPlayHistoryRefreshing check makes a call that arrives while a refresh is
            // marked as running return without fetching.
            if (UserManager.Status.LoginStatus == LoginStatus.LoggedIn && !IsPlayHistoryRefreshing)
            {
                IsPlayHistoryRefreshing = true;
                var endTime = DateTime.Now;
                // Period 1 is the last seven days; otherwise the window reaches back period months
                // from now, so period 3 asks for the three months before this moment.
                var startTime = period == 1 ? endTime.AddDays(-7) : endTime.AddMonths(-period);
                try
                {
                    var historyItems = await UserManager.RefreshPlayHistory(startTime, endTime);
                    // The status is checked again after the await so that a log-off during the
                    // fetch does not put old history back on screen.
                    if (UserManager.Status.LoginStatus == LoginStatus.LoggedIn)
                    {
                        // ToDisplayItems runs inside the try. A parse failure, an anime with no
                        // episodes or a bad image URL therefore ends in the catch, and the
                        // previous list stays shown.
                        PlayHistories = new ObservableCollection<PlayHistoryAnimeDisplayItem>(ToDisplayItems(historyItems));
                    }
                }
                catch (Exception e)
                {
                    Logger.Warning(e, "刷新播放历史失败", "刷新信息");
                }
                // Cleared after the try and catch so that a failed fetch does not block later
                // refreshes.
                IsPlayHistoryRefreshing = false;
            }
        }

        public ObservableCollection<PlayHistoryAnimeDisplayItem> PlayHistories
        {
            get
            {
                return playHistories;
            }
            set
            {
                playHistories = value;
                OnPropertyChanged("PlayHistories");
            }
        }

        public ICommand LogOffCommand { get; set; }
        public ICommand TryLoginCommand { get; set; }
        public ICommand NavigateBackCommand { get; set; }
        public ICommand LoginQQCommand { get; set; }
        public ICommand LoginWeiboCommand { get; set; }
        public ICommand LoginOAuthCommand { get; set; }
        public ICommand RefreshPlayHistoryCommand { get; set; }
        public ICommand ChangePlayHistoryPeriodCommand { get; set; }
        void DoOAuthLogin(OAuthType type)
        {
            LoginOAuth helper = new LoginOAuth(type);
            // ShowDialogEx yields a nullable bool. Only true triggers the normal login, which then
            // raises the status change that updates this view model.
            var result = helper.ShowDialogEx();
            if (result == true)
            {
                TryLoginCommand.Execute(null);
            }
        }
        

        List<PlayHistoryAnimeDisplayItem> ToDisplayItems(IEnumerable<Torlatro.Acplay.ClientLibrary.Service.Entity.PlayHistoryAnimeItem> animeItems)
        {
            // Each anime takes its LastTime from its newest episode, and the list is sorted newest
            // first by parsing that string again in the same pattern.
            return animeItems
                .Select(a => new PlayHistoryAnimeDisplayItem()
                {
                    AnimeId = a.AnimeId,
                    AnimeTitle = a.AnimeTitle,
                    ImageUri = TryConvertUri(a.ImageUrl),
                    LastTime = ParseMaxTime(a.Episodes),
                    Episodes = ToDisplayItems(a.Episodes)
                })
                .OrderByDescending(a => DateTime.ParseExact(a.LastTime, "yyyy年MM月dd日 HH点mm分ss秒", System.Globalization.CultureInfo.CurrentCulture)).ToList();
        }
        Uri TryConvertUri(string imageSource)
        {
            if (string.IsNullOrWhiteSpace(imageSource))
            {
                // A null, empty or whitespace URL falls back to the placeholder icon. Any other
                // string must be an absolute URI, or the Uri constructor throws.
                return new Uri("pack://application:,,,/Icons/Empty.png");
            }
            return new Uri(imageSource);
        }
        PlayHistoryEpisodeDisplayItem[] ToDisplayItems(IEnumerable<Torlatro.Acplay.ClientLibrary.Service.Entity.PlayHistoryEpisodeItem> episodes)
        {
            // Episodes are sorted by ascending EpisodeId, not by watch time.
            return episodes
                .Select(a => new PlayHistoryEpisodeDisplayItem()
                {
                    EpisodeId = a.EpisodeId,
                    EpisodeTitle = a.EpisodeTitle,
                    DisplayTitle = ConvertTitle(a),
                    Time = a.Time
                })
                .OrderBy(a => a.EpisodeId).ToArray();
        }

        string ConvertTitle(Torlatro.Acplay.ClientLibrary.Service.Entity.PlayHistoryEpisodeItem episode)
        {
            // The last four digits of the id decide the label. For example, id 12340005 gives 5
            // and shows "5". Id 12349001 gives 9001, so the title up to its first space is shown,
            // and "SP1 Extra" becomes "SP1".
            var episodeNumber = episode.EpisodeId % 10000;
            if (episodeNumber < 9000)
            {
                return episodeNumber.ToString();
            }
            var index = episode.EpisodeTitle.IndexOf(' ');
            // A title with no space, or one that starts with a space, is shown whole.
            if (index <= 0)
            {
                return episode.EpisodeTitle;
            }
            else
            {
                return episode.EpisodeTitle.Substring(0, index);
            }
        }
        string ParseMaxTime(IEnumerable<Torlatro.Acplay.ClientLibrary.Service.Entity.PlayHistoryEpisodeItem> episodes)
        {
            // Every episode time must match the pattern under the current culture. Max throws on
            // an empty sequence, so an anime without episodes fails the whole conversion.
            return episodes.Select(a => DateTime.ParseExact(a.Time, "yyyy年MM月dd日 HH点mm分ss秒", System.Globalization.CultureInfo.CurrentCulture)).Max().ToString("yyyy年MM月dd日 HH点mm分ss秒");
        }

        void FetchUserProfileImage(LoginStatus status)
        {
            if (status == LoginStatus.LoggedIn)
            {
                // The continuation runs whether the task succeeds, faults or is cancelled. Each
                // case is then handled on the dispatcher.
                UserManager.GetProfileImageFile().ContinueWith((t) =>
                {
                    DispatchHelper.Invoke(() =>
                    {
                        // Status is checked before Result is read, because reading Result on a
                        // faulted task would throw. A null or empty path also falls back to the
                        // placeholder.
                        if (t.Status != TaskStatus.RanToCompletion || string.IsNullOrEmpty(t.Result))
                        {
                            LogoIcon = new BitmapImage(new Uri("pack://application:,,,/Icons/Empty.png"));
                        }
                        else
                        {
                            // Each assignment to LogoIcon raises PropertyChanged. The image is set
                            // up between BeginInit and EndInit, and the returned path must form an
                            // absolute URI.
                            LogoIcon = new BitmapImage();
                            LogoIcon.BeginInit();
                            LogoIcon.UriSource = new Uri(t.Result, UriKind.Absolute);
                            LogoIcon.EndInit();
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                });
            }
            else if (status == LoginStatus.Guest)
            {
                DispatchHelper.Invoke(() =>
                {
                    LogoIcon = new BitmapImage(new Uri("pack://application:,,,/Icons/Empty.png"));
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
    }
}
