/*
 * Shows the candidate matches for one file, lets the user filter them by type or search by name,
 * and posts the chosen match through the injected match manager. The constructor wires up the
 * commands, and it fetches matches itself when none are passed in. GenerateTypeList builds the
 * type filter from Matches, and setting SelectedAnimeType fills MatchResults, so both must be
 * redone whenever Matches is replaced. Each closing command sets Result before it calls
 * CloseWindowAction, so the caller can read the outcome after the window closes.
 */
namespace Torlatro.Acplay.Client.AppWindow
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Zensatec.ClientModel;

    using FirstFloor.ModernUI.Presentation;
    using FirstFloor.ModernUI.Windows.Controls;

    using Torlatro.Acplay.ClientLibrary.Service.Entity;
    using Torlatro.Injection;
    using Torlatro.Injection.ModernUI;
    using Torlatro.Log;

    public class ChooseMatchWindowViewModel : InjectedNotifyPropertyChanged
    {
        private readonly FileInformation fileInfo;

        public ChooseMatchWindowViewModel(List<MatchResult> matches, FileInformation fileInfo, bool showSearchTab = false)
        {
            // A null list becomes empty, so the filtering and counting below never see null; the
            // empty case then starts the fetch further down.
            this.Matches = matches ?? new List<MatchResult>();
            this.fileInfo = fileInfo;
            // SearchCommand is created here, so it exists before the view binds to it.
            this.InitSearchViewModel();
            this.Title = Path.GetFileName(fileInfo.FilePath);
            // This also selects the type with id 0, which fills MatchResults with every passed-in
            // match.
            this.GenerateTypeList();

            this.SwitchToSearchCommand = new RelayCommand(a => { this.SelectedTabIndex = 1; });
            this.SkipCommand = new RelayCommand(a =>
            {
                // A null Result tells the caller the user skipped; nothing is posted.
                this.Result = null;
                // CloseWindowAction is supplied by the view, so the commands still run when it is
                // unset.
                if (this.CloseWindowAction != null)
                {
                    this.CloseWindowAction();
                }
            });

            this.ConfirmCommand = new RelayCommand(a =>
            {
                // The command parameter is used directly; any value that is not a MatchResult
                // gives a null Result.
                this.Result = a as MatchResult;
                this.MatchManager.PostMatch(this.Result, this.fileInfo);
                if (this.CloseWindowAction != null)
                {
                    this.CloseWindowAction();
                }
            });
            this.OkCommand = new RelayCommand(
                a =>
                {
                    this.Result = this.SelectedResult;
                    this.MatchManager.PostMatch(this.Result, this.fileInfo);
                    if (this.CloseWindowAction != null)
                    {
                        this.CloseWindowAction();
                    }
                },
                a => this.SelectedResult != null);

            if (showSearchTab)
            {
                this.SelectedTabIndex = 1;
            }

            if (!this.Matches.Any())
            {
                // The continuation runs off the UI thread, so the update is sent back through the
                // dispatcher. If the task failed, t.Result throws, the exception is logged, and
                // Matches stays empty.
                this.MatchManager.GetMatches(this.fileInfo, false, true, true).ContinueWith(t =>
                    DispatchHelper.Invoke(
                        () =>
                        {
                            try
                            {
                                this.Matches = t.Result;
                                // This rebuilds the type list and resets the filter to id 0 for
                                // the fetched matches.
                                this.GenerateTypeList();
                            }
                            catch (Exception e)
                            {
                                Logger.Warning(e);
                            }
                        },
                        DispatcherPriority.Normal));
            }
        }

        /// <summary>
        /// Keeps the type with id 0 plus each type that has at least one match, and appends the
        /// match count to the names of the kept types. For example, matches of types 1, 1 and 2
        /// against a list of types 0, 1, 2 and 3 drop type 3 and label type 1 with 2 and type 2
        /// with 1.
        /// </summary>
        private void GenerateTypeList()
        {
            var types = AnimeType.GetTypeList();
            types.RemoveAll(a => a.TypeId != 0 && this.Matches.FirstOrDefault(mr => mr.Type == a.TypeId) == null);
            types.Where(a => a.TypeId != 0).ToList().ForEach(a => { a.TypeName = a.TypeName + string.Format(" （{0}）", this.Matches.Count(mr => mr.Type == a.TypeId)); });
            this.TypeList = new System.Collections.ObjectModel.ObservableCollection<AnimeType>(types);
            // First throws unless GetTypeList returns an entry with id 0; that entry stands for no
            // filter.
            this.SelectedAnimeType = this.TypeList.First(a => a.TypeId == 0);
        }

        [Inject]
        public IMatchManager MatchManager { get; set; }

        private System.Collections.ObjectModel.ObservableCollection<AnimeType> typeList;

        public System.Collections.ObjectModel.ObservableCollection<AnimeType> TypeList
        {
            get { return this.typeList; }
            set
            {
                this.typeList = value;
                this.OnPropertyChanged("TypeList");
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<MatchResult> matchResults;

        public System.Collections.ObjectModel.ObservableCollection<MatchResult> MatchResults
        {
            get { return this.matchResults; }
            set
            {
                this.matchResults = value;
                this.OnPropertyChanged("MatchResults");
            }
        }

        private AnimeType selectedAnimeType;

        public AnimeType SelectedAnimeType
        {
            get { return this.selectedAnimeType; }
            set
            {
                // A null selection is ignored, so the current filter and MatchResults stay as they
                // are.
                if (value == null)
                {
                    return;
                }

                this.selectedAnimeType = value;
                // Each call builds a new collection from Matches. Id 0 copies every match, and any
                // other id keeps only the matches of that type.
                this.MatchResults = 
                    this.selectedAnimeType.TypeId == 0
                        ? new System.Collections.ObjectModel.ObservableCollection<MatchResult>(this.Matches)
                        : new System.Collections.ObjectModel.ObservableCollection<MatchResult>(this.Matches.Where(a => a.Type == this.selectedAnimeType.TypeId));
                this.OnPropertyChanged("MatchResults");
            }
        }

        private List<MatchResult> matches;

        /// <summary>
        /// This has no change notification. A new list shows in the view only after
        /// GenerateTypeList runs again.
        /// </summary>
        private List<MatchResult> Matches
        {
            get { return this.matches; }
            set { this.matches = value; }
        }

        private MatchResult result;

        public MatchResult Result
        {
            get { return this.result; }
            set
            {
                this.result = value;
                this.OnPropertyChanged("Result");
            }
        }

        private string title;

        public string Title
        {
            get { return this.title; }
            set
            {
                this.title = value;
                this.OnPropertyChanged("Title");
            }
        }

        public ICommand SwitchToSearchCommand { get; set; }

        public ICommand SkipCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public ICommand OkCommand { get; set; }

        public Action CloseWindowAction { get; set; }

        /// <summary>
        /// Index 1 is the tab that SwitchToSearchCommand and the showSearchTab argument select.
        /// </summary>
        private int _selectedTabIndex = 0;

        public int SelectedTabIndex
        {
            get { return this._selectedTabIndex; }
            set
            {
                this._selectedTabIndex = value;
                this.OnPropertyChanged("SelectedTabIndex");
            }
        }

        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// The command's lambda is async, so it returns to the caller at the first await. Idle is
        /// false while the search runs, so the view can block a second search.
        /// </summary>
        public void InitSearchViewModel()
        {
            this.SearchCommand = new RelayCommand(
                async a =>
                    {
                        // Empty or whitespace-only text shows a message and stops before any
                        // request is made.
                        if (string.IsNullOrWhiteSpace(this.AnimeName))
                        {
                            ModernDialog.ShowMessage("请输入搜索文本", "", MessageBoxButton.OK);
                            return;
                        }

                        this.Idle = false;
                        try
                        {
                            var response = await this.MatchManager.SearchAll(this.AnimeName, this.EpisodeName);
                            var animes = response.Animes;
                            if (animes == null)
                            {
                                // A response without animes is shown as an empty result list
                                // instead of failing in Select.
                                animes = new Anime[0];
                            }

                            this.SearchResults = new System.Collections.ObjectModel.ObservableCollection<AnimeViewItem>(
                                animes.Select(anime => new AnimeViewItem(anime)));
                            // When the response sets HasMore, only part of the results is shown,
                            // and a message asks the user to narrow the search.
                            if (response.HasMore)
                            {
                                ModernDialog.ShowMessage("搜索到的结果数量过多，已为您显示部分结果。请缩小搜索范围。", "提示", MessageBoxButton.OK);
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors are logged and swallowed, so the line below always sets Idle
                            // back to true.
                            Logger.Warning(e);
                        }

                        this.Idle = true;
                    });
        }

        private bool idle = true;

        public bool Idle
        {
            get { return this.idle; }
            set
            {
                this.idle = value;
                this.OnPropertyChanged("Idle");
            }
        }

        /// <summary>
        /// This starts empty so the results list has something to bind to before the first search.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<AnimeViewItem> searchResults = new System.Collections.ObjectModel.ObservableCollection<AnimeViewItem>();

        public System.Collections.ObjectModel.ObservableCollection<AnimeViewItem> SearchResults
        {
            get { return this.searchResults; }
            set
            {
                this.searchResults = value;
                this.OnPropertyChanged("SearchResults");
            }
        }

        private string animeName;

        public string AnimeName
        {
            get { return this.animeName; }
            set
            {
                this.animeName = value;
                this.OnPropertyChanged("AnimeName");
            }
        }

        private string episodeName;

        public string EpisodeName
        {
            get { return this.episodeName; }
            set
            {
                this.episodeName = value;
                this.OnPropertyChanged("EpisodeName");
            }
        }

        private MatchResult selectedResult;

        /// <summary>
        /// OkCommand reads this value, and its null check decides whether OK can run.
        /// </summary>
        public MatchResult SelectedResult
        {
            get { return this.selectedResult; }
            set
            {
                this.selectedResult = value;
                this.OnPropertyChanged("SelectedResult");
            }
        }
    }
}
