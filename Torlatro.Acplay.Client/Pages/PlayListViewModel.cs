/*
 * Backs a playlist page: the view model keeps a list of display rows (PlayList) that runs parallel
 * to the list of file paths held by PlayListManager, so row i always describes path i. Each add
 * goes through PlayListManager.AddFile first and then appends a row through AddFileReources, and
 * each removal drops both entries at the same index. Setting PlayListSelectedIndex drives the
 * detail panel: it calls SelectedPlayListItemChanged, which calls ShowDetail to fill the Detail*
 * properties from the match and related caches and to drop files that are gone from disk. The
 * commands (add, import, export, sort, remove, clear, match choice, third-party sources, batch
 * caching) all work on these two lists and on the current selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;

using Torlatro.Acplay.Client.AppWindow;
using Torlatro.Acplay.Client.AppWindow.ThirdParty;
using Torlatro.Acplay.Client.Model.Implementation;
using Zensatec.Cache.Accessor;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using Torlatro.Log;
using Zensatec.ClientModel;
using FileDialog = Microsoft.Win32.FileDialog;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace Torlatro.Acplay.Client.Pages
{

    public class PlayListViewModel : InjectedNotifyPropertyChanged
    {
        /// <summary>
        /// Display rows, one per path in PlayListManager.PlayList and in the same order.
        /// RefreshFiles replaces this collection instead of clearing it.
        /// </summary>
        private ObservableCollection<PlayListItem> playList;
        /// <summary>
        /// -1 means nothing is selected, and the detail panel is hidden in that case.
        /// </summary>
        private int playListSelectedIndex;
        private string detailFilePath;
        private string detailFileName;
        /// <summary>
        /// File size text in MiB with one decimal place, set by ShowDetail.
        /// </summary>
        private string detailFileSize;
        private ObservableCollection<RelatedItem> detailThirdPartySource;
        private string detailMatchResult;
        private bool isDetailPanelVisible;
        /// <summary>
        /// Index into DetailThirdPartySource, or -1 when no related source is selected.
        /// </summary>
        private int thirdPartySelectedIndex;
        /// <summary>
        /// True while BatchCacheCommand_Execute is walking the list.
        /// </summary>
        private bool isBatchCaching;
        /// <summary>
        /// 获取或设置播放列表管理器
        /// 该属性将由构造器根据配置初始化
        /// </summary>
        [Torlatro.Injection.Inject]
        public IPlayListManager PlayListManager { get; set; }
        /// <summary>
        /// 获取或设置实体管理器
        /// </summary>
        [Torlatro.Injection.Inject]
        public ICacheEntityManager CacheEntityManager { get; set; }
        /// <summary>
        /// 获取或设置匹配管理器
        /// </summary>
        [Torlatro.Injection.Inject]
        public IMatchManager MatchManager { get; set; }
        /// <summary>
        /// 获取或设置读取管理器
        /// </summary>
        [Torlatro.Injection.Inject]
        public ILoadManager LoadManager { get; set; }
        /// <summary>
        /// 获取或设置助手管理类
        /// </summary>
        [Torlatro.Injection.Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }
        /// <summary>
        /// 获取或设置匹配信息缓存访问器
        /// </summary>
        [Torlatro.Injection.Inject]
        public IMatchCacheAccessor MatchCacheAccessor { get; set; }
        /// <summary>
        /// 获取或设置关联数据缓存访问器
        /// </summary>
        [Torlatro.Injection.Inject]
        public IRelatedCacheAccessor RelatedCacheAccessor { get; set; }
        /// <summary>
        /// 获取或设置播放器上下文实例
        /// </summary>
        [Torlatro.Injection.Inject]
        public IContext Context { get; set; }
        /// <summary>
        /// 获取手动指定匹配的命令
        /// </summary>
        public System.Windows.Input.ICommand ChooseMatchCommand { get; set; }
        /// <summary>
        /// 获取添加第三方信息的命令
        /// </summary>
        public System.Windows.Input.ICommand AddThirdPartyCommand { get; set; }
        /// <summary>
        /// 获取删除播放列表项的命令
        /// </summary>
        public System.Windows.Input.ICommand RemovePlayListItemCommand { get; set; }
        /// <summary>
        /// 获取添加文件到播放列表的命令
        /// </summary>
        public System.Windows.Input.ICommand AddToPlayListCommand { get; set; }
        /// <summary>
        /// 获取播放选中视频的命令
        /// </summary>
        public System.Windows.Input.ICommand PlaySelectedCommand { get; set; }
        /// <summary>
        /// 获取清空播放列表的命令
        /// </summary>
        public System.Windows.Input.ICommand ClearPlayListCommand { get; set; }
        /// <summary>
        /// 获取删除第三方信息的命令
        /// </summary>
        public System.Windows.Input.ICommand RemoveThirdPartyCommand { get; set; }
        /// <summary>
        /// 获取导入播放列表的命令
        /// </summary>
        public System.Windows.Input.ICommand ImportCommand { get; set; }
        /// <summary>
        /// 获取导出播放列表的命令
        /// </summary>
        public System.Windows.Input.ICommand ExportCommand { get; set; }
        /// <summary>
        /// 获取排序播放列表的命令
        /// </summary>
        public System.Windows.Input.ICommand SortCommand { get; set; }
        /// <summary>
        /// 获取批量预缓存弹幕的命令
        /// </summary>
        public System.Windows.Input.ICommand BatchCacheCommand { get; set; }
        /// <summary>
        /// 构造器
        /// </summary>
        public PlayListViewModel()
        {
            // The fields are set directly, so neither setter's change notification nor its detail
            // refresh runs during construction.
            playListSelectedIndex = -1;
            thirdPartySelectedIndex = -1;
            //Init Commands
            ChooseMatchCommand = new RelayCommand(ChooseMatchCommand_Execute);
            AddThirdPartyCommand = new RelayCommand(AddThirdPartyCommand_Execute);
            RemovePlayListItemCommand = new RelayCommand(RemovePlayListItemCommand_Execute);
            AddToPlayListCommand = new RelayCommand(AddToPlayListCommand_Execute);
            PlaySelectedCommand = new RelayCommand(PlaySelectedCommand_Execute);
            ClearPlayListCommand = new RelayCommand(ClearPlayListCommand_Execute);
            RemoveThirdPartyCommand = new RelayCommand(RemoveThirdPartyCommand_Execute);
            BatchCacheCommand = new RelayCommand(BatchCacheCommand_Execute);
            SortCommand = new RelayCommand(SortCommand_Execute);
            ImportCommand = new RelayCommand(ImportCommand_Execute);
            ExportCommand = new RelayCommand(ExportCommand_Execute);
        }
        #region 命令
        /// <summary>
        /// 执行批量预缓存弹幕的方法
        /// </summary>
        /// <param name="obj">执行方法传入的参数</param>
        private async void BatchCacheCommand_Execute(object obj)
        {
            //确定要操作吗？
            if (ModernDialog.ShowMessage(string.Format(Torlatro.Acplay.Client.Properties.Resources.PlaylistViewModel_BatchCacheMessage, Environment.NewLine), Torlatro.Acplay.Client.Properties.Resources.PlaylistViewModel_BatchCacheMessage_Title, MessageBoxButton.YesNo) == true)
            {
                // Stays true until the whole list has been walked, including files dropped along
                // the way.
                this.IsBatchCaching = true;
                // One MatchContext is shared by every preload call in this run.
                MatchContext ctx = new MatchContext();
                // The count is read again on each pass because ShowDetail can shrink the list
                // while the loop runs.
                for (int i = 0; i < PlayListManager.PlayList.Count; i++)
                {
                    PlayList[i].IsCaching = true;
                    // Setting the selection also starts the setter's own detail refresh for row i,
                    // so the panel follows the file being cached.
                    PlayListSelectedIndex = i;
                    string filePath = PlayListManager.PlayList[i];
                    // The comments for this path are preloaded first, and ShowDetail then reloads
                    // the row's match text from the match cache.
                    await LoadManager.PreloadComments(filePath, ctx);
                    await ShowDetail(i);
                    if (File.Exists(filePath))
                    {
                        PlayList[i].IsCaching = false;
                    }
                    else
                    {
                        // ShowDetail dropped the missing file and its row, so the next file now
                        // has this index.
                        i--;
                    }
                }
                // Clearing the selection hides the detail panel once the run ends.
                PlayListSelectedIndex = -1;
                this.IsBatchCaching = false;
            }
        }
        /// <summary>
        /// 执行删除第三方信息的方法
        /// </summary>
        /// <param name="parameter">执行方法传入的参数</param>
        private async void RemoveThirdPartyCommand_Execute(object parameter)
        {
            // A related source must be selected, and PlayListSelectedIndex supplies the video file
            // it belongs to.
            if (this.ThirdPartySelectedIndex >= 0)
            {
                var source = DetailThirdPartySource[ThirdPartySelectedIndex];
                // The cache entry is built from the selected source together with the selected
                // file's path.
                await RelatedCacheAccessor.RemoveRelated(source.ToRelatedEntity(new FileInformation { FilePath = PlayListManager.PlayList[PlayListSelectedIndex] }));//删除数据库
                // The same index is then removed from the bound collection, so the displayed list
                // matches the cache.
                DetailThirdPartySource.RemoveAt(ThirdPartySelectedIndex);//删除UI的显示
                //获取这个视频对应的Episode ID
                var match = await MatchCacheAccessor.FindMatchByName(new FileInformation { FilePath = PlayListManager.PlayList[PlayListSelectedIndex] }.ToVideoInformation().FileName);
                // The match is looked up by file name. When no match is cached, the result is null
                // and no vote is sent.
                var result = match.ToMatchResult();
                if (result != null)
                { //给服务器一个反馈，避免再次被索引
                     await MatchManager.DownVoteRelated(result.EpisodeId, source.Url);
                }
            }
        }
        /// <summary>
        /// 执行清空播放列表的方法
        /// </summary>
        /// <param name="obj">执行方法传入的参数</param>
        private void ClearPlayListCommand_Execute(object obj)
        {
            ClearPlayList();
        }
        /// <summary>
        /// 清空播放列表
        /// </summary>
        private async void ClearPlayList()
        {
            // The manager's list is emptied first, so RefreshFiles rebuilds an empty row
            // collection. The selection is then set to -1 to hide the panel.
            PlayListManager.ClearPlayList();
            await RefreshFiles();
            PlayListSelectedIndex = -1;
        }
        /// <summary>
        /// 执行播放选中视频的方法
        /// </summary>
        /// <param name="obj">执行方法传入的参数</param>
        private void PlaySelectedCommand_Execute(object obj)
        {
            Play();
        }
        /// <summary>
        /// 执行添加文件到列表的方法
        /// </summary>
        /// <param name="obj">执行方法传入的参数</param>
        private void AddToPlayListCommand_Execute(object obj)
        {
            AddFileToPlaylist();
        }
        /// <summary>
        /// 执行导入的方法
        /// </summary>
        /// <param name="obj"></param>
        private async void ImportCommand_Execute(object obj)
        {
            // Imports a plain text playlist that holds one path per line.
            OpenFileDialog od = new OpenFileDialog();
            od.Filter = "Text File (*.txt)|*.txt";
            od.Multiselect = false;
            if (od.ShowDialog() == true)
            {
                var lines = File.ReadAllLines(od.FileName);
                foreach (var line in lines)
                {
                    // Lines with this prefix are skipped as comments.
                    if (line.StartsWith("<comment-prefix>"))
                    {
                        continue;
                    }
                    string fullPath = line;
                    // A relative line is resolved against the folder of the playlist file, so
                    // "sub\ep1.mkv" in a list stored in folder F becomes F\sub\ep1.mkv.
                    if (!Path.IsPathRooted(line))
                    {
                        fullPath = Path.Combine(Path.GetDirectoryName(od.FileName), line);
                    }
                    // A row is added only when the file exists and the manager accepted it, which
                    // keeps the two lists in step.
                    if (File.Exists(fullPath) && PlayListManager.AddFile(fullPath))
                    {
                        await AddFileReources(fullPath);
                    }
                }
            }
            
        }
        /// <summary>
        /// 执行导出的方法
        /// </summary>
        /// <param name="obj"></param>
        private async void ExportCommand_Execute(object obj)
        {
            SaveFileDialog sd = new SaveFileDialog();
            sd.Filter = "Text File (*.txt)|*.txt";
            if (sd.ShowDialog() == true)
            {
                // Writes the manager's paths one per line in playlist order, a format
                // ImportCommand_Execute reads back.
                File.WriteAllLines(sd.FileName, PlayListManager.PlayList.ToArray());
            }
        }
        /// <summary>
        /// 执行排序的方法
        /// </summary>
        /// <param name="parameter">排序方式描述</param>
        private async void SortCommand_Execute(object parameter)
        {
            // The parameter must have the form "Method|Direction". For example, "Filename|Desc"
            // gives method "Filename" with asc false; any direction other than "Asc" counts as
            // descending.
            var param = parameter.ToString().Split('|');
            string method = param[0];
            bool asc = (param[1] == "Asc");
            //更新列表
            var source = PlayListManager.PlayList.ToList();
            // "Filename" orders the paths with NaturalSorter.SortNaturally, and the result is
            // reversed for descending order.
            if (method == "Filename")
            {
                source = Torlatro.Acplay.Client.Model.Utility.NaturalSorter.SortNaturally(source.ToArray());
                if (!asc)
                {
                    source.Reverse();
                }
            }
            // "Filetype" orders the paths by extension only. List.Sort is not stable, so files
            // sharing an extension can change their relative order. Any other method keeps the
            // current order but still rebuilds the list.
            if (method == "Filetype")
            {
                source.Sort(CompareByExtension);
                if (!asc)
                {
                    source.Reverse();
                }
            }
            //清空列表
            ClearPlayList();
            //重新添加
            foreach (var item in source)
            {
                // Each path is added back through the manager and then appended as a row, so the
                // indices of both lists follow the new order.
                PlayListManager.AddFile(item);
                await AddFileReources(item);
            }

        }
        /// <summary>
        /// 执行手动指定匹配的方法
        /// </summary>
        /// <param name="obj">执行方法传入的命令</param>
        private async void ChooseMatchCommand_Execute(object obj)
        {
            // Starts empty, so a query that throws falls through to the manual choice with no
            // candidates.
            List<MatchResult> matchResults = new List<MatchResult>();
            var fileInfo  = new FileInformation { FilePath = DetailFilePath };
            //自动查询匹配
            try
            {
                matchResults = await this.MatchManager.GetMatches(fileInfo, false, true, false);
            }
            catch (Exception ex)
            {
                // A failed query is only logged and treated like an empty result.
                Logger.Warning(ex);
            }
            MatchResult result = null;
            //如果找不到匹配的结果
            if (matchResults.Any() == false || matchResults[0] == null)
            {
                // With no usable candidate, the choice window opens without a list for this file.
                ChooseMatchWindowViewModel vm = new ChooseMatchWindowViewModel(null, fileInfo,true);
                new ChooseMatchWindow(vm).ShowDialogEx();
                result= vm.Result;
            }
            else if (matchResults.Count > 1)//找到多个结果
            {
                // With several candidates, the user chooses one of them in the window.
                ChooseMatchWindowViewModel vm = new ChooseMatchWindowViewModel(matchResults, fileInfo, false);
                new ChooseMatchWindow(vm).ShowDialogEx();
                result = vm.Result;
            }
            else
            {
                // A single candidate is taken without asking.
                result = matchResults[0];
            }
            // A null result leaves the cache and both displays unchanged.
            if (result != null)
            {
                // The choice is stored for this file, and then both the detail text and the
                // selected row show it as "anime title > episode title".
                await this.MatchCacheAccessor.AddOrUpdate(result.ToMatchEntity(fileInfo));
                string str = result.AnimeTitle + " > " + result.EpisodeTitle;
                this.DetailMatchResult = str;
                //更新列表
                this.PlayList[this.PlayListSelectedIndex].MatchResult = str;
            }
        }
        /// <summary>
        /// 执行添加第三方信息命令
        /// </summary>
        /// <param name="parameter">无用的参数</param>
        private async void AddThirdPartyCommand_Execute(object parameter)
        {
            // The cached match for the shown file is passed on to the third-party window and may
            // be null.
            var match = await MatchCacheAccessor.FindMatchByName(new FileInformation { FilePath = DetailFilePath }.ToVideoInformation().FileName);
            var matchResult = match.ToMatchResult();
            var vm = new ThirdPartyWindowViewModel(matchResult, DetailFilePath);
            new ThirdPartyWindow(vm) { }.ShowDialogEx();
            // After the modal window closes, the detail is reloaded so the related list shows what
            // was added there.
            await ShowDetail(this.PlayListSelectedIndex);
        }
        /// <summary>
        /// 执行删除播放列表的命令
        /// </summary>
        /// <param name="parameter"></param>
        private async void RemovePlayListItemCommand_Execute(object parameter)
        {
            // Nothing happens without a selected row.
            if (this.PlayListSelectedIndex >= 0)
            {
                // The removed position is kept here because the selection is moved before the
                // removal.
                int fileIndex = PlayListSelectedIndex;
                // The selection moves to the next item. Only when the last item is being removed
                // does it move to the previous one. A single-item list ends at -1, and the count
                // check below also sets -1. The next item moves up into the removed index, so the
                // selection follows it there after the removal.
                if (PlayListSelectedIndex != PlayListManager.PlayList.Count - 1)
                {
                    // Example: with 3 items and row 1 selected, the selection goes to 2. After row
                    // 1 is removed, 2 > 1, so the selection is set to 1, which now holds that same
                    // file.
                    this.PlayListSelectedIndex += 1;
                }
                else
                {
                    // Example: with 3 items and row 2 selected, the selection goes to 1. Row 2 is
                    // removed, and 1 is not greater than 2, so the selection stays on 1.
                    this.PlayListSelectedIndex -= 1;
                }
                //先删除媒体库中的媒体
                await PlayListManager.RemoveFile(PlayListManager.PlayList[fileIndex]);
                PlayList.RemoveAt(fileIndex);
                if (PlayList.Count == 0)
                {
                    this.PlayListSelectedIndex = -1;
                }
                else if (PlayListSelectedIndex > fileIndex)
                {
                    this.PlayListSelectedIndex = fileIndex;
                }
            }
        }
        #endregion
        #region 数据绑定
        /// <summary>
        /// 获取或设置播放列表源
        /// </summary>
        public ObservableCollection<PlayListItem> PlayList
        {
            get
            {
                return playList;
            }
            set
            {
                // The whole collection is replaced and PlayList is raised, so bindings pick up the
                // new instance.
                playList = value;
                this.OnPropertyChanged("PlayList");
            }
        }
        /// <summary>
        /// 获取或设置播放列表选中的索引
        /// 该属性的更改会影响整个详细信息面板的显示
        /// </summary>
        public int PlayListSelectedIndex
        {
            get
            {
                return playListSelectedIndex;
            }
            set
            {
                // The setter stores and announces the new index, then starts the detail refresh
                // without awaiting it, so it returns before ShowDetail finishes.
                playListSelectedIndex = value;
                this.OnPropertyChanged("PlayListSelectedIndex");
                SelectedPlayListItemChanged();
            }
        }
        /// <summary>
        /// 当选择的播放列表项目更改时触发
        /// </summary>
        private async Task SelectedPlayListItemChanged()
        {
            // A valid index loads the detail before the panel is shown. A negative index only
            // hides it.
            if (this.playListSelectedIndex >= 0)
            {
                await ShowDetail(this.playListSelectedIndex);
                IsDetailPanelVisible = true;
            }
            else
            {
                IsDetailPanelVisible = false;
            }
            //触发Detail页的虚拟播放列表绑定
            this.OnPropertyChanged("ExternalPlaylist");
        }
        /// <summary>
        /// 显示特定索引的媒体
        /// </summary>
        /// <param name="playListIndex">播放列表索引</param>
        private async Task ShowDetail(int playListIndex)
        {
            // playListIndex must be a valid index into the manager's list.
            var filePath = PlayListManager.PlayList[playListIndex];
            // A file that no longer exists on disk is dropped from the manager's list, and its row
            // with it, once even when two calls show it. The detail fields keep their previous values.
            if (!File.Exists(filePath))
            {
                await PlayListManager.RemoveFile(PlayListManager.PlayList[playListIndex]);
                if (this.PlayList.Count > PlayListManager.PlayList.Count)
                {
                    this.PlayList.RemoveAt(playListIndex);
                }
            }
            else
            {
                // These fields are filled only for a file that exists, so the panel never shows
                // data for a missing file.
                this.DetailFileName = Path.GetFileName(filePath);
                this.DetailFilePath = filePath;
                // Bytes are divided by 1048576 and formatted with one decimal place in the current
                // culture, so 157286400 bytes shows as "150.0".
                this.DetailFileSize = (new FileInfo(filePath).Length/ (1024d * 1024) ).ToString("F1");
                //update matchresult
                var match = await MatchCacheAccessor.FindMatchByName(new FileInformation { FilePath = filePath }.ToVideoInformation().FileName);
                var matchResult = match.ToMatchResult();
                // A cached match updates both the detail text and the row. Without one, the row
                // keeps its earlier text.
                if (matchResult != null)
                {
                    var str = matchResult.AnimeTitle + " > " + matchResult.EpisodeTitle;
                    this.DetailMatchResult = str;
                    this.PlayList[playListIndex].MatchResult = str;
                }
                else
                {
                    // The fallback text is shown only in the detail panel.
                    this.DetailMatchResult = "未找到匹配信息";
                }
                //get related
                this.DetailThirdPartySource = new ObservableCollection<RelatedItem>(await this.RelatedCacheAccessor.FindRelatedByFileInfo(new FileInformation { FilePath = filePath }));
            }
        }
        #endregion
        #region 数据绑定
        /// <summary>
        /// 获取或设置当前显示的文件路径
        /// </summary>
        public string DetailFilePath
        {
            get
            {
                return detailFilePath;
            }
            set
            {
                detailFilePath = value;
                this.OnPropertyChanged("DetailFilePath");
            }
        }
        /// <summary>
        /// 获取或设置当前显示的文件名称
        /// </summary>
        public string DetailFileName
        {
            get
            {
                return detailFileName;
            }
            set
            {
                detailFileName = value;
                this.OnPropertyChanged("DetailFileName");
            }
        }
        /// <summary>
        /// 获取或设置当前显示的文件大小字符描述
        /// </summary>
        public string DetailFileSize
        {
            get
            {
                return detailFileSize;
            }
            set
            {
                detailFileSize = value;
                this.OnPropertyChanged("DetailFileSize");
            }
        }
        /// <summary>
        /// 获取或设置当前显示的弹幕匹配结果字符描述
        /// </summary>
        public string DetailMatchResult
        {
            get
            {
                return detailMatchResult;
            }
            set
            {
                detailMatchResult = value;
                this.OnPropertyChanged("DetailMatchResult");
            }
        }
        /// <summary>
        /// 获取或设置当前显示的弹幕第三方弹幕地址
        /// </summary>
        public ObservableCollection<RelatedItem> DetailThirdPartySource
        {
            get
            {
                return detailThirdPartySource;
            }
            set
            {
                detailThirdPartySource = value;
                this.OnPropertyChanged("DetailThirdPartySource");
            }
        }
        /// <summary>
        /// 获取或设置是否显示详细信息面板
        /// </summary>
        public bool IsDetailPanelVisible
        {
            get
            {
                return isDetailPanelVisible;
            }
            set
            {
                isDetailPanelVisible = value;
                this.OnPropertyChanged("IsDetailPanelVisible");
            }
        }
        /// <summary>
        /// 获取或设置第三方列表选中的项目
        /// </summary>
        public int ThirdPartySelectedIndex
        {
            get
            {
                return thirdPartySelectedIndex;
            }
            set
            {
                thirdPartySelectedIndex = value;
                this.OnPropertyChanged("ThirdPartySelectedIndex");
            }
        }
        /// <summary>
        /// 获取或设置是否正在批量缓存
        /// </summary>
        public bool IsBatchCaching
        {
            get
            {
                return isBatchCaching;
            }
            set
            {
                isBatchCaching = value;
                this.OnPropertyChanged("IsBatchCaching");
            }
        }
        #endregion
        #region 添加文件
        /// <summary>
        /// 获取所有的可以添加的扩展名加描述
        /// </summary>
        /// <returns>所有可以添加的扩展名加描述</returns>
        private static string GetAllExtensionFilter()
        {
            // Builds an open-file filter of the form "<AllSupported text>|*x;*y" from the
            // '|'-separated extension resource. Each entry x becomes "*x;".
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(Properties.Resources.MainWindow_SelectFile_AllSupported + "|");
            var arr = Properties.Resources.Global_AllVaildExtension.Split('|');
            arr.ToList().ForEach((item) =>
            {
                stringBuilder.Append("*" + item + ";");
            });
            // Only the trailing ';' left by the last entry is removed.
            return stringBuilder.ToString().TrimEnd(';');
        }
        /// <summary>
        /// 刷新文件列表(从外部触发内部的刷新)
        /// </summary>
        public async Task Refresh()
        {
            // Rebuilds every row from the manager's current paths and leaves the selection index
            // unchanged.
            await RefreshFiles();
        }
        /// <summary>
        /// 选中当前正在播放的文件
        /// </summary>
        public async Task SelectCurrentPlaying()
        {
            // Both the current file and its path must be set. IndexOf returns -1 for a path that
            // is not in the list, and that hides the panel.
            if (Context.CurrentFile != null && Context.CurrentFile.FilePath != null)
            {
                PlayListSelectedIndex = PlayListManager.PlayList.IndexOf(Context.CurrentFile.FilePath);
            }
        }
        /// <summary>
        /// 添加播放列表项
        /// </summary>
        /// <param name="files">内容</param>
        private async Task AddFileReources(params string[] files)//add to playlist
        {
            // Paths are appended in the order given. A path with no cached match gets an empty
            // match text.
            foreach (var path in files)
            {
                string match = "";
                var entity = await this.MatchCacheAccessor.FindMatchByName(new FileInformation { FilePath = path }.ToVideoInformation().FileName);
                var matchResult = entity.ToMatchResult();
                if (matchResult != null)
                {
                    match = matchResult.AnimeTitle + " > " + matchResult.EpisodeTitle;
                }
                this.PlayList.Add(new PlayListItem { FileName = Path.GetFileName(path), MatchResult = match });
            }
        }
        /// <summary>
        /// 刷新文件列表
        /// </summary>
        private async Task RefreshFiles()
        {
            // A new collection replaces the old one instead of clearing it, so the PlayList setter
            // notifies the view.
            this.PlayList = new ObservableCollection<PlayListItem>();
            await AddFileReources(PlayListManager.PlayList.ToArray());
        }
        #endregion
        #region 播放文件
        /// <summary>
        /// 播放文件列表总选中的文件
        /// </summary>
        private void Play()
        {
            // Plays the selected path through the LoadFile delegate. When no delegate is set, the
            // null-conditional call does nothing.
            if (this.PlayListSelectedIndex >= 0)
            {
                this.FrameHelperManager.LoadFile?.Invoke(this.PlayListManager.PlayList[this.PlayListSelectedIndex]);
            }
        }
        /// <summary>
        /// 通过GUI选择文件添加到播放列表
        /// </summary>
        private async Task AddFileToPlaylist()
        {
            // The filter is built from the supported extensions, and several files can be chosen
            // at once.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = GetAllExtensionFilter();
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == true)
            {
                foreach (var file in openFileDialog.FileNames)
                {
                    // Only files the manager accepts get a row, so a rejected file leaves both
                    // lists unchanged.
                    if (PlayListManager.AddFile(file))
                    {
                        await AddFileReources(file);
                    }
                }
            }
            
        }
        #endregion
        #region 排序信息
        /// <summary>
        /// 比较字符串名称排序
        /// </summary>
        /// <param name="a">第一个字符串</param>
        /// <param name="b">第二个字符串</param>
        /// <returns>比较结果</returns>
        private static int CompareByExtension(string a, string b)
        {
            // Compares extensions only, ignoring case under the current culture, so ".MKV" equals
            // ".mkv". A file with no extension has "" and sorts before all the others when
            // ascending.
            return string.Compare(Path.GetExtension(a), Path.GetExtension(b), StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion
    }
}
