/*
 * Runs a window where the user finds third-party comment sources, collects their URLs or local
 * files in UrlList, then loads and merges all their comments into DmItems. Searches fill
 * ResultList, and assigning SelectedProvider filters that list into DisplayResultList. Clicking a
 * result fetches its sub-results, which are cached in resultDictionary by URL. Confirm walks
 * UrlList in order, parses or downloads each entry, shifts its times, posts the fetched URLs
 * through MatchManager and then calls CloseAction. IsIdle and the two progress properties report
 * each long step, and CloseAction must be set before Confirm runs.
 */
using Zensatec.ClientModel;
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.IO;
using Zensatec.Configuration;
using Zensatec.Provider;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;


namespace Torlatro.Acplay.Client.AppWindow.ThirdParty
{
    /// <summary>
    /// Property setters raise change notification by name. Handlers reach the injected managers, so
    /// those must be populated before the constructor body runs, because the body already calls
    /// ThirdPartyManager.
    /// </summary>
    public class ThirdPartyWindowViewModel : InjectedNotifyPropertyChanged
    {
        /// <summary>
        /// 搜索结果列表
        /// </summary>
        public List<DisplaySearchResult> ResultList { get; set; }

        /// <summary>
        /// 搜索按钮命令
        /// </summary>
        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// 确定按钮命令
        /// </summary>
        public ICommand ConfirmCommand { get; set; }

        /// <summary>
        /// 编辑URL按钮命令
        /// </summary>
        public ICommand EditUrlListCommand { get; set; }

        /// <summary>
        /// 解析输入的URL文本命令
        /// </summary>
        public ICommand ParseInputUrlTextCommand { get; set; }

        /// <summary>
        /// 添加本地文件命令
        /// </summary>
        public ICommand AddLocalFileCommand { get; set; }

        /// <summary>
        /// 用于填充combobox的服务商列表
        /// </summary>
        private ObservableCollection<ProviderInfo> providerList;
        /// <summary>
        /// Entries pair a display name with a comment provider. The entry at index 0 has a null
        /// CommentProvider, which Search and the SelectedProvider setter treat as "all providers".
        /// </summary>
        public ObservableCollection<ProviderInfo> ProviderList
        {
            get { return providerList; }
            set { providerList = value; }
        }

        /// <summary>
        /// 已选择的相关URL列表
        /// </summary>
        private ObservableCollection<DisplayRelatedItem> urlList = new ObservableCollection<DisplayRelatedItem>();
        /// <summary>
        /// Has no setter, so EditUrlCollectionWindow and this class always share one collection
        /// instance, and edits made in that window show up here.
        /// </summary>
        public ObservableCollection<DisplayRelatedItem> UrlList
        {
            get { return urlList; }
        }

        /// <summary>
        /// 当前是否正在工作
        /// “工作”指的是解析弹幕、加载URL文本等耗时操作
        /// </summary>
        private bool isIdle = true;
        /// <summary>
        /// Set false while searching, loading sub-results or confirming, and set back to true when
        /// each of these finishes.
        /// </summary>
        public bool IsIdle
        {
            get { return isIdle; }
            set
            {
                isIdle = value;
                OnPropertyChanged("IsIdle");
            }
        }
        /// <summary>
        /// 当前已选择的搜索服务商
        /// </summary>
        private ProviderInfo selectedProvider;
        public ProviderInfo SelectedProvider
        {
            get { return selectedProvider; }
            set
            {
                // The setter does more than store the value: it saves the choice as the default to
                // the user config, then rebuilds the visible results from ResultList. Search
                // reassigns the same value on purpose to trigger this.
                selectedProvider = value;
                OnPropertyChanged("SelectedProvider");

                //默认服务商
                GlobalConfig.User.Config.DefaultSearchProvider = selectedProvider.ProviderName;
                GlobalConfig.User.Save();

                // With the all-providers entry, every result is copied. Otherwise only results
                // whose Provider.DisplayName equals the selected provider's DisplayName are kept.
                var list = selectedProvider.CommentProvider == null ? new List<DisplaySearchResult>(ResultList) : ResultList.Where(a => a.Provider.DisplayName == selectedProvider.CommentProvider.DisplayName).ToList();
                // Refreshes each IsAdded flag against the current UrlList, because items may have
                // been added or removed since the results were built.
                list.ForEach(a => a.IsAdded = IsAdded(a.Url));
                // Sorts ascending by SortOrder, so results with orders 3, 1 and 2 appear as 1, 2,
                // 3.
                list.Sort((a, b) => a.SortOrder - b.SortOrder);

                DisplayResultList = new ObservableCollection<DisplaySearchResult>(list);
            }
        }

        /// <summary>
        /// URL是否已添加到列表
        /// </summary>
        private bool IsAdded(string url)
        {
            return UrlList.Any(dri => dri.Url.Equals(url, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// 当前进度
        /// </summary>
        private int currentProgress = 0;
        /// <summary>
        /// Search sets this to 1 of 1. ShowCollection starts at 0 of 1 and HandleResult moves it to
        /// 1. Confirm counts from 1 up to UrlList.Count.
        /// </summary>
        public int CurrentProgress
        {
            get { return currentProgress; }
            set
            {
                currentProgress = value;
                OnPropertyChanged("CurrentProgress");
            }
        }

        /// <summary>
        /// 总进度
        /// </summary>
        private int totalProgress = 0;
        public int TotalProgress
        {
            get { return totalProgress; }
            set
            {
                totalProgress = value;
                OnPropertyChanged("TotalProgress");
            }
        }

        /// <summary>
        /// 用于前台显示的搜索结果
        /// </summary>
        private ObservableCollection<DisplaySearchResult> displayResultList;
        public ObservableCollection<DisplaySearchResult> DisplayResultList
        {
            get { return displayResultList; }
            set
            {
                displayResultList = value;
                OnPropertyChanged("DisplayResultList");
            }
        }

        /// <summary>
        /// 搜索文本
        /// </summary>
        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// 弹幕文件名
        /// </summary>
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// 用于储存三方源搜索、弹幕加载的结果
        /// KEY：URL；VALUE：搜索结果
        /// </summary>
        private readonly Dictionary<string, SearchResult[]> resultDictionary = new Dictionary<string, SearchResult[]>();

        /// <summary>
        /// 弹幕解析服务商管理器
        /// </summary>
        [Inject]
        public IThirdPartyManager ThirdPartyManager { get; set; }

        /// <summary>
        /// 缓存管理器
        /// </summary>
        [Inject]
        public Zensatec.ClientModel.ICacheEntityManager CacheEntityManager { get; set; }

        /// <summary>
        /// 弹幕匹配管理器
        /// </summary>
        [Inject]
        public Zensatec.ClientModel.IMatchManager MatchManager { get; set; }

        /// <summary>
        /// 帧辅助管理器
        /// </summary>
        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        /// <summary>
        /// 当前被处理的文件路径
        /// </summary>
        readonly string filePath;

        /// <summary>
        /// 弹幕列表
        /// </summary>
        public List<Torlatro.DmEngine.DmItem> DmItems { get; set; }

        /// <summary>
        /// 关闭窗体的方法
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// 添加到URL列表按钮命令
        /// </summary>
        public ICommand AddToListCommand { get; set; }

        /// <summary>
        /// 搜索到的单条结果命令
        /// </summary>
        public ICommand ShowCollectionCommand { get; set; }

        /// <summary>
        /// 构建新视图模型
        /// </summary>
        /// <param name="targetMatch">匹配到的目标番剧；为Search预输入</param>
        /// <param name="filePath">文件路径地址</param>
        public ThirdPartyWindowViewModel(Torlatro.Acplay.ClientLibrary.Service.Entity.MatchResult targetMatch, string filePath)
        {
            // Kept only for Confirm, which posts every fetched URL against this path.
            this.filePath = filePath;

            // Each command wraps a private handler and passes the binding's CommandParameter
            // straight through as the handler's object argument.
            SearchCommand = new RelayCommand(Search);
            AddToListCommand = new RelayCommand(AddToList);
            ShowCollectionCommand = new RelayCommand(ShowCollection);
            EditUrlListCommand = new RelayCommand(EditUrlList);
            ConfirmCommand = new RelayCommand(Confirm);
            ParseInputUrlTextCommand = new RelayCommand(ParseInputUrlText);
            AddLocalFileCommand = new RelayCommand(AddLocalFile);

            // Must come before SelectedProvider is assigned below, because the setter copies or
            // filters ResultList and needs a list to exist.
            ResultList = new List<DisplaySearchResult>();
            // Skips providers whose DisplayName is blank or equals the "参考样式" entry, then wraps
            // each remaining provider with its display name.
            ProviderList = new ObservableCollection<ProviderInfo>(ThirdPartyManager.GetAllProviders().Where(a =>
            {
                if (string.IsNullOrWhiteSpace(a.DisplayName)) return false;
                else if (a.DisplayName.Equals("参考样式", StringComparison.CurrentCultureIgnoreCase)) return false;
                else return true;
            }).Select(a => new ProviderInfo() { ProviderName = a.DisplayName, CommentProvider = a }));
            // Inserted at index 0, so it is also the fallback chosen by First() below.
            ProviderList.Insert(0, new ProviderInfo() { ProviderName = "快速搜索" });
            // Restores the saved default provider by name, or uses the all-providers entry when
            // none matches. Running the setter here also creates DisplayResultList, which starts
            // empty.
            SelectedProvider = ProviderList.FirstOrDefault(a => a.ProviderName == GlobalConfig.User.Config.DefaultSearchProvider) ?? ProviderList.First();

            this.FileName = Path.GetFileName(this.filePath);

            // With a match, the search box is prefilled as "<anime> <episode>" and a search starts
            // at once. Search is async void, so the constructor returns before the results arrive.
            if (targetMatch != null)
            {
                SearchText = CombineSearchText(targetMatch.AnimeTitle, targetMatch.EpisodeTitle);
                this.Search(SearchText);
            }
            else if (!string.IsNullOrEmpty(filePath))
            {
                // Without a match, a name derived from the file is used as the search text only
                // when IsEpisode finds no episode marker in it. Otherwise the box stays empty.
                var videoInfo = new Zensatec.ClientModel.FileInformation { FilePath = filePath }.ToVideoInformation();
                string fileName = videoInfo.FileName;
                if (IsEpisode(fileName) == false) SearchText = fileName;
            }
        }

        /// <summary>
        /// 按搜索服务商 搜索
        /// </summary>
        /// <param name="parameter">搜索文本</param>
        private async void Search(object parameter)
        {
            string searchText = parameter.ToString();
            // Blank text returns before IsIdle changes, so the UI is never locked by an empty
            // search.
            if (string.IsNullOrWhiteSpace(searchText)) return;
            this.CurrentProgress = 1;
            this.TotalProgress = 1;
            this.IsIdle = false;
            var taskList = new List<Task<SearchResult[]>>();
            var searchResults = new List<DisplaySearchResult>();

            // The all-providers entry starts one search per provider entry that has a
            // CommentProvider. Any other selection searches only its own provider.
            if (this.SelectedProvider.CommentProvider == null)
            {
                taskList.AddRange(ProviderList.Where(p => p.CommentProvider != null).Select(p => p.CommentProvider.Search(new SearchConditions { Keyword = searchText })));
            }
            else
            {
                taskList.Add(this.SelectedProvider.CommentProvider.Search(new SearchConditions { Keyword = searchText }));
            }

            try
            {
                // WhenAll throws when any task fails. The exception is logged and swallowed so the
                // results of the tasks that succeeded are still shown.
                await TaskEx.WhenAll(taskList);
            }
            catch (Exception ex)
            {
                Torlatro.Log.Logger.Warning(ex);
            }

            foreach (var task in taskList)
            {
                // Faulted or cancelled tasks add nothing, and each of their inner exceptions is
                // logged. Only completed tasks have their Result read.
                if (task.Status == TaskStatus.Canceled || task.Status == TaskStatus.Faulted)
                {
                    if (task.Exception != null) task.Exception.InnerExceptions.ToList().ForEach(exc => Torlatro.Log.Logger.Warning(exc));
                    continue;
                }
                // Copies each provider result into a display item and marks it as added when its
                // URL is already in UrlList.
                task.Result.ToList().ForEach(sr => searchResults.Add(new DisplaySearchResult
                {
                    Url = sr.Url,
                    Title = sr.Title,
                    ImageUrl = sr.ImageUrl,
                    CommentCount = sr.CommentCount,
                    Details = sr.Details,
                    Provider = sr.Provider,
                    SortOrder = sr.SortOrder,
                    IsCollection = sr.IsCollection,
                    IsAdded = IsAdded(sr.Url),
                }));
            }

            // Merges the results of all providers into one list ordered by SortOrder, ascending.
            searchResults.Sort((sr1, sr2) => sr1.SortOrder - sr2.SortOrder);

            DisplayResultList.Clear();
            // The new list replaces ResultList, and the self-assignment on the next line re-runs
            // the setter to filter it into a fresh DisplayResultList.
            this.ResultList = searchResults;
            this.SelectedProvider = this.SelectedProvider;
            this.IsIdle = true;
        }

        /// <summary>
        /// 添加本地文件
        /// </summary>
        /// <param name="parameter"></param>
        private void AddLocalFile(object parameter)
        {
            // Multiple files can be chosen at once. The first filter offers video and subtitle
            // types together, and the last offers every file.
            var openFileDlg = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "视频、字幕文件|*.flv;*.mp4;*.mkv;*.mov;*.wmv;*.rmvb;*.avi;*.ass;*.ssa;*.xml;*.srt;*.rtf;*.pgs;*.lrc;*.txt;*.sbv|视频文件|*.flv;*.wmv;*.mp4;*.avi;*.mov;*.rmvb;*.mkv|字幕文件|*.lrc;*.ass;*.ssa;*.srt;*.rtf;*.xml;*.pgs;*.sbv|所有文件|*.*",
                Title = "选择视频/字幕文件",
                Multiselect = true
            };
            var result = openFileDlg.ShowDialog();
            // ShowDialog returns a nullable bool, and anything other than true, such as a cancel,
            // adds nothing.
            if (result != true) return;
            var fileNames = openFileDlg.FileNames;
            fileNames.ToList().ForEach(filePath =>
            {
                // Files that no provider accepts are skipped without any message.
                var provider = ThirdPartyManager.GetProvider(filePath);
                if (provider == null) return;

                // The local path is stored as Url. GetComments later sees that File.Exists holds
                // for it and parses the file's text instead of downloading.
                var dri = new DisplayRelatedItem()
                {
                    Provider = provider.DisplayName,
                    Shift = 0f,
                    Title = Path.GetFileName(filePath),
                    Url = filePath,
                };
                if (!UrlList.Contains(dri)) UrlList.Add(dri);
            });
        }

        /// <summary>
        /// 解析输入的URL文本
        /// </summary>
        /// <param name="parameter"></param>
        private void ParseInputUrlText(object parameter)
        {
            string urlText = parameter.ToString();
            // Each non-empty line, split on Environment.NewLine, is treated as one URL.
            var urlLines = urlText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var unsupportedUrlList = new List<string>();
            urlLines.ForEach(url =>
            {
                var provider = ThirdPartyManager.GetProvider(url);
                if (provider == null)
                {
                    unsupportedUrlList.Add(url);
                    return;
                }
                var dri = new DisplayRelatedItem()
                {
                    Provider = provider.DisplayName,
                    Shift = 0f,
                    Title = url,
                    Url = url,
                };
                // Whether an entry is a duplicate depends on DisplayRelatedItem's own equality,
                // not on the case-insensitive URL check that IsAdded uses.
                if (!UrlList.Contains(dri)) UrlList.Add(dri);
            });
            // The Any() check matters because Aggregate throws on an empty sequence. Every
            // unsupported line is listed in a single message, one per line.
            if (unsupportedUrlList.Any()) FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage("以下URL不是支持的弹幕源：" + Environment.NewLine + unsupportedUrlList.Aggregate((s1, s2) => s1 + Environment.NewLine + s2), "解析错误", MessageBoxButton.OK);
        }

        /// <summary>
        /// 编辑URL列表
        /// </summary>
        /// <param name="parameter"></param>
        private void EditUrlList(object parameter)
        {
            var win = new EditUrlCollectionWindow(UrlList);
            // The window receives the live UrlList, so no copying back is needed after it closes.
            win.ShowDialogEx();
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        /// <param name="parameter"></param>
        async private void Confirm(object parameter)
        {
            // The total is fixed before the loop, and the loop then reports progress 1 through n.
            TotalProgress = UrlList.Count;

            IsIdle = false;
            DmItems = new List<Torlatro.DmEngine.DmItem>();
            var postDictionary = new Dictionary<Torlatro.Acplay.ClientLibrary.Service.Entity.RelatedItem, string>();
            // Items are awaited one at a time, so DmItems follows the order of UrlList, and any
            // login prompt appears for one item at a time.
            for (int i = 0; i < UrlList.Count; i++)
            {
                CurrentProgress = i + 1;
                var di = UrlList[i];
                var provider = ThirdPartyManager.GetProvider(di.Url);
                // GetComments appends to DmItems and records each downloaded URL in
                // postDictionary.
                await GetComments(provider, di, postDictionary);
            }

            //返回记录结果
            try
            {
                Torlatro.Log.Logger.Info("Post URL of comments to Anime Server...");

                // Only URLs fetched over the network are in postDictionary, because local files
                // are never added to it. The first exception stops the remaining posts, and it is
                // only logged.
                foreach (var kvp in postDictionary)
                    MatchManager.PostRelated(filePath, kvp.Value, kvp.Key.Url, kvp.Key.Shift);
            }
            catch (Exception exc)
            {
                Torlatro.Log.Logger.Warning(exc);
            }

            IsIdle = true;
            // Runs even when some items loaded nothing, so the window always closes after a
            // confirm.
            this.CloseAction();
        }

        /// <summary>
        /// 获取弹幕，已解析的结果将会填充到弹幕列表
        /// </summary>
        private async Task GetComments(Zensatec.Provider.ICommentProvider provider, DisplayRelatedItem di, Dictionary<Torlatro.Acplay.ClientLibrary.Service.Entity.RelatedItem, string> postDictionary)
        {
            // Loops so that the same item can be retried after a login window closes. Every other
            // outcome leaves through a break.
            while (true)
            {
                Torlatro.Log.Logger.Info(string.Format("Processing {0},url is {1} shifts {2}...", provider, di.Url, di.Shift));
                // The hash is the cache key, used both when storing fresh comments and when
                // falling back to the cache.
                var hash = provider.GetHash(di.Url);
                bool useCache = false;
                string sourceProvider = "";
                try
                {
                    //解析数据
                    List<Torlatro.DmEngine.DmItem> dmItems;
                    // A path that exists on disk is parsed from its text, and it is neither cached
                    // nor posted.
                    if (File.Exists(di.Url))
                    {
                        dmItems = await provider.ParseInputString(File.ReadAllText(di.Url));
                    }
                    else
                    {
                        dmItems = await provider.GetComments(di.Url);
                        // Fresh downloads are cached under the hash before the time shift below is
                        // applied, so the cache holds the unshifted times.
                        CacheEntityManager.ThirdPartyCommentCacheManager.AddCache(new Zensatec.ClientModel.Cache.ThirdPartyCommentCacheEntity
                        {
                            Key = hash,
                            Comments = dmItems.ToArray()
                        });
                        postDictionary.Add(di, provider.ToString());
                    }
                    //调整时间轴
                    dmItems.ForEach(item =>
                    {
                        // Applies the per-item offset, so a comment at 10.0 with a Shift of -2.5
                        // ends up at 7.5.
                        item.Time += di.Shift;
                    });

                    dmItems.ForEach(this.DmItems.Add);
                }
                catch (NeedLoginException nle)
                {
                    Torlatro.Log.Logger.Warning(nle);
                    sourceProvider = nle.SourceProvider;
                }
                catch (Exception exc)
                {
                    // Any other failure falls back to the comments cached for the same hash.
                    Torlatro.Log.Logger.Warning(exc);
                    useCache = true;
                }
                if (useCache)
                {
                    // The query runs on a worker task. With no cache entry, the item contributes
                    // nothing, and the loop ends without a retry.
                    var cacheEntity = await TaskEx.Run(() => CacheEntityManager.ThirdPartyCommentCacheManager.QueryCache(hash).FirstOrDefault());
                    IEnumerable<Torlatro.DmEngine.DmItem> cacheResult = cacheEntity == null ? new List<Torlatro.DmEngine.DmItem>() : new List<Torlatro.DmEngine.DmItem>(cacheEntity.Comments);
                    cacheResult.ToList().ForEach(this.DmItems.Add);
                    break;
                }
                // Only the two named sources get a login prompt. Declining, or any other source,
                // falls through to the break, so that item adds no comments.
                if (sourceProvider.Equals("bilibili", StringComparison.CurrentCultureIgnoreCase))
                {
                    var result = ModernDialog.ShowMessage("需要登录Bilibili才能加载弹幕，是否登录" + Environment.NewLine + "(仅登录一次，本地保存Cookie；不会保存密码)", "登录授权", MessageBoxButton.OKCancel);
                    if (result.HasValue == true && result.Value == true)
                    {
                        var win = new BilibiliLoginWindow();
                        win.ShowDialogEx();
                        // Retries the same item after the login window closes, whether or not the
                        // login succeeded.
                        continue;
                    }
                }
                else if (sourceProvider.Equals("acfun", StringComparison.CurrentCultureIgnoreCase))
                {
                    var result = ModernDialog.ShowMessage("需要登录Acfun才能加载弹幕，是否登录" + Environment.NewLine + "(仅登录一次，本地保存Cookie；不会保存密码)", "登录授权", MessageBoxButton.OKCancel);
                    if (result.HasValue == true && result.Value == true)
                    {
                        var win = new AcfunLoginWindow();
                        win.ShowDialogEx();
                        continue;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// 搜索到的某个条目被点击，查找subResults（副结果）
        /// </summary>
        /// <param name="parameter"></param>
        private async void ShowCollection(object parameter)
        {
            // Ignores any parameter that is not a DisplaySearchResult.
            var sr = parameter as DisplaySearchResult;
            if (sr == null) return;

            this.CurrentProgress = 0;
            this.TotalProgress = 1;
            this.IsIdle = false;

            IEnumerable<Zensatec.Provider.SearchResult> subResults = null;
            // A result clicked before reuses its stored sub-results without a network call, and
            // the work ends there.
            if (resultDictionary.ContainsKey(sr.Url))
            {
                this.HandleResult(resultDictionary[sr.Url]);
                this.IsIdle = true;
                return;
            }
            bool needLogin = false;
            while (true)
            {
                needLogin = false;
                try
                {
                    // The array is stored before HandleResult runs, so a second click on the same
                    // URL takes the cached path above.
                    subResults = await ThirdPartyManager.GetSubResults(sr);
                    resultDictionary[sr.Url] = subResults.ToArray();
                    this.HandleResult(subResults);
                    break;
                }
                catch (NeedLoginException nle)
                {
                    Torlatro.Log.Logger.Warning(nle);
                    needLogin = true;
                }
                catch (Exception exc)
                {
                    Torlatro.Log.Logger.Warning(exc);
                    // A failure that is not a login failure shows a network error and ends the
                    // loop, because needLogin is still false.
                    ModernDialog.ShowMessage("无法连接到弹幕服务器..." + Environment.NewLine + "请确保网络通畅。", "错误", MessageBoxButton.OK);
                }
                // Every login failure here prompts for Bilibili, whichever provider raised it, and
                // accepting the prompt retries the fetch.
                if (needLogin)
                {
                    var result = ModernDialog.ShowMessage("需要登录Bilibili才能继续搜索/加载弹幕，是否登录" + Environment.NewLine + "(仅登录一次，本地保存Cookie；不会保存密码)", "登录授权", MessageBoxButton.OKCancel);
                    if (result.HasValue == true && result.Value == true)
                    {
                        var win = new BilibiliLoginWindow();
                        win.ShowDialogEx();
                        continue;
                    }
                }
                break;
            }
            this.IsIdle = true;
        }

        /// <summary>
        /// 按<paramref name="subResults"/>来增加到列表中
        /// </summary>
        /// <param name="subResults"></param>
        private void HandleResult(IEnumerable<Zensatec.Provider.SearchResult> subResults)
        {
            CurrentProgress = 1;
            var resultList = new List<DisplayRelatedItem>();
            // Reuses the array when one was passed in, which avoids enumerating the sequence
            // twice.
            var array = subResults as Zensatec.Provider.SearchResult[] ?? subResults.ToArray();
            // A single sub-result is added directly. Otherwise CollectionWindow receives
            // resultList and is shown modally, and whatever that list holds after the window
            // closes is added.
            if (array.Length == 1)
            {
                resultList.Add(array[0].ToDisplayRelatedItem());
            }
            else
            {
                //显示选择框
                var win = new CollectionWindow(array, resultList);
                win.ShowDialogEx();
            }


            resultList.ForEach(rr =>
            {
                // Entries already present by DisplayRelatedItem equality are skipped, so clicking
                // the same collection twice adds no duplicates.
                if (!UrlList.Contains(rr)) UrlList.Add(rr);
            });
        }

        /// <summary>
        /// 当ADD按钮点击时，将当前选中的结果集加入到主列表中
        /// </summary>
        /// <param name="parameter"></param>
        private void AddToList(object parameter)
        {
            // Works as a toggle: the URL is added when it is absent and removed when present, with
            // the same case-insensitive check that IsAdded uses.
            var searchResult = parameter as DisplaySearchResult;
            if (searchResult == null) return;

            if (!UrlList.Any(dri => dri.Url.Equals(searchResult.Url, StringComparison.CurrentCultureIgnoreCase)))
            {
                UrlList.Add(new DisplayRelatedItem()
                {
                    Provider = ThirdPartyManager.GetProvider(searchResult.Url).DisplayName,
                    Title = searchResult.Title,
                    Url = searchResult.Url
                });
                // Updating the flag on the clicked item keeps its button state in step with
                // UrlList without rebuilding DisplayResultList.
                searchResult.IsAdded = true;
            }
            else
            {
                UrlList.Remove(UrlList.First(dri => dri.Url.Equals(searchResult.Url, StringComparison.CurrentCultureIgnoreCase)));
                searchResult.IsAdded = false;
            }
        }

        /// <summary>
        /// 组合搜索标题
        /// </summary>
        /// <param name="animeTitle"></param>
        /// <param name="episodeTitle"></param>
        /// <returns></returns>
        private string CombineSearchText(string animeTitle, string episodeTitle)
        {
            // The episode part keeps only its leading number, optionally after "第". For example,
            // "12 xxx" becomes "12", and "3" is padded to "03". "第5话" yields "第5", which is not
            // numeric and so stays unpadded. Without a number the first word is kept, or the whole
            // title when it has no space.
            Match match = Regex.Match(episodeTitle, @"^第?[\d]+");
            if (match.Success) episodeTitle = match.Value;
            else if (episodeTitle.IndexOf(' ') >= 0) episodeTitle = episodeTitle.Substring(0, episodeTitle.IndexOf(' '));
            int episodeNumber;
            // A purely numeric episode is padded to at least two digits, so "7" becomes "07" while
            // "123" stays "123".
            if (int.TryParse(episodeTitle, out episodeNumber)) episodeTitle = episodeNumber.ToString("00");
            // Joins the two parts with one space, so "Foo" and "3 xxx" give "Foo 03".
            return animeTitle + " " + episodeTitle;
        }

        /// <summary>
        /// 判断<paramref name="fileName"/>中是否包含对应的季度/集数，若包含则返回True
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsEpisode(string fileName)
        {
            // Comparing in upper case lets "ep", "Ep" and "EP" all match. The CJK markers below
            // are not changed by ToUpper.
            if (fileName.ToUpper().Contains("EP")) return true;
            if (fileName.ToUpper().Contains("#")) return true;
            if (fileName.ToUpper().Contains("第")) return true;
            if (fileName.ToUpper().Contains("話")) return true;
            if (fileName.ToUpper().Contains("话")) return true;
            if (fileName.ToUpper().Contains("回")) return true;
            if (fileName.ToUpper().Contains("不足")) return true;
            if (fileName.ToUpper().Contains("全")) return true;
            if (fileName.ToUpper().Contains("終")) return true;
            if (fileName.ToUpper().Contains("终")) return true;
            if (fileName.ToUpper().Contains("テレビ")) return true;
            // Matches an "s" followed by digits anywhere in the name, ignoring case, so "Show S02"
            // and "show s1" both count as episode names.
            if (System.Text.RegularExpressions.Regex.IsMatch(fileName, @"s[0-9]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) return true;//S1

            // When no marker is found, the constructor uses the name derived from the file as the
            // initial search text.
            return false;
        }
    }
}
