/*
 * Backs a search window: the user picks a category, enters a series name and, for the first
 * category, an episode number. The search command checks these inputs, asks the injected match
 * manager for matches and publishes them as a new results collection. Every property setter raises
 * a change notification so bindings refresh, and choosing the category also toggles the episode
 * panel. Idle is cleared while a search is pending and set again when it ends.
 */
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Acplay.Client.Properties;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using System.Windows.Input;
using Torlatro.Log;
using System;
using Zensatec.ClientModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace Torlatro.Acplay.Client.AppWindow
{
    public abstract class SearchWindowViewModel : InjectedNotifyPropertyChanged
    {
        /// <summary>
        /// Category choices offered to the view, keyed by the integer stored in SelectedType; key 0
        /// maps to SearchType.Anime and any other key to SearchType.OVA.
        /// </summary>
        private ObservableCollection<KeyValuePair<int, string>> _animeTypes;
        private int _selectedType = 0;
        private bool _showEpPanel = true;
        private bool _idle = true;
        private ObservableCollection<MatchResult> _searchResults = new System.Collections.ObjectModel.ObservableCollection<MatchResult>();
        private string _animeName;
        private string _episodeName;
        private MatchResult _selectedResult;

        [Inject]
        public IMatchManager MatchManager { get; set; }
        public ICommand SearchCommand { get; set; }
        public SearchWindowViewModel()
        {
            // Keys 0 and 1 must stay in step with SearchCommandExecute and the SelectedType
            // setter, which both treat 0 specially.
            _animeTypes = new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<int, string>>
            {
                new System.Collections.Generic.KeyValuePair<int, string>(0,"番剧/电影"),
                new System.Collections.Generic.KeyValuePair<int, string>(1, "OVA/VER")
            };
            this.SearchCommand = new RelayCommand(SearchCommandExecute);
        }
        /// <summary>
        /// Runs as async void from the command, so an exception cannot reach the caller; the try
        /// block catches errors from the lookup and logs them instead.
        /// </summary>
        private async void SearchCommandExecute(object obj)
        {
            if (string.IsNullOrWhiteSpace(this.AnimeName))
            {
                ModernDialog.ShowMessage("请输入剧集名！", string.Empty, System.Windows.MessageBoxButton.OK);
                return;
            }
            else if (this.SelectedType == 0)
            {
                // Only category 0 requires an episode number, which must be 01 to 09 or a run of
                // two or more digits: "05" and "2013" pass, while "5", "1a" and an empty value
                // bring up a prompt.
                if (string.IsNullOrWhiteSpace(this.EpisodeName) || !Regex.IsMatch(this.EpisodeName, @"^(0[1-9]|\d{2,})$"))
                {
                    ModernDialog.ShowMessage("请输入剧集序数！(如2013/05)", string.Empty, System.Windows.MessageBoxButton.OK);
                    return;
                }
            }
            this.Idle = false;
            try
            {
                SearchType type = SelectedType == 0 ? SearchType.Anime : Torlatro.Acplay.ClientLibrary.Service.Entity.SearchType.OVA;
                var results = await this.MatchManager.SearchMatches(type, this.AnimeName, this.EpisodeName);
                // Replacing the whole collection raises SearchResults once and drops the results
                // of the previous search, where adding items would keep them.
                this.SearchResults = new System.Collections.ObjectModel.ObservableCollection<Torlatro.Acplay.ClientLibrary.Service.Entity.MatchResult>(results);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex);
            }
            // Reached after a success and after a logged failure alike, so an error does not leave
            // the window marked busy.
            this.Idle = true;
        }

        public ObservableCollection<KeyValuePair<int, string>> AnimeTypes
        {
            get { return _animeTypes; }
            set
            {
                _animeTypes = value;
                this.OnPropertyChanged("AnimeTypes");
            }
        }

        public int SelectedType
        {
            get { return _selectedType; }
            set
            {
                _selectedType = value;
                this.OnPropertyChanged("SelectedType");
                // The episode input is shown only for category 0, which matches the check in
                // SearchCommandExecute that requires it there.
                this.ShowEpPanel = _selectedType == 0;
            }
        }

        public bool ShowEpPanel
        {
            get { return _showEpPanel; }
            set
            {
                _showEpPanel = value;
                this.OnPropertyChanged("ShowEpPanel");
            }
        }

        public bool Idle
        {
            get { return _idle; }
            set
            {
                _idle = value;
                this.OnPropertyChanged("Idle");
            }
        }

        public ObservableCollection<MatchResult> SearchResults
        {
            get { return _searchResults; }
            set
            {
                _searchResults = value;
                OnPropertyChanged("SearchResults");
            }
        }

        public string AnimeName
        {
            get { return _animeName; }
            set
            {
                _animeName = value;
                OnPropertyChanged("AnimeName");
            }
        }

        public string EpisodeName
        {
            get { return _episodeName; }
            set
            {
                _episodeName = value;
                OnPropertyChanged("EpisodeName");
            }
        }

        public MatchResult SelectedResult
        {
            get { return _selectedResult; }
            set
            {
                _selectedResult = value;
                OnPropertyChanged("SelectedResult");
            }
        }
    }
}
