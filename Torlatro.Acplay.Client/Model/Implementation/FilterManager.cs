/*
 * Hides chat comments that match a merged list of filter rules drawn from three sources: an
 * official list downloaded from a service, user-defined custom filters kept in the saved settings,
 * and text-mode rules set at runtime. Any source change sets a dirty flag, and the next build
 * compiles a fresh list with regexes ready. ApplyFilters then marks each visual comment as ignored
 * or shown. ApplyFilterAndSave runs the full sequence on a worker task: rebuild, save the
 * settings, apply, and raise FilterChanged.
 */
namespace Torlatro.Acplay.Client.Model.Implementation
{
    using Zensatec.ClientModel;
    using Zensatec.Configuration;
    using Torlatro.Acplay.Client.Model;
    using Torlatro.Acplay.ClientLibrary.Service;
    using Torlatro.Acplay.ClientLibrary.Service.Entity;
    using Torlatro.DmEngine;
    using Torlatro.EventService;
    using Torlatro.Injection;
    using Torlatro.Log;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    class FilterManager : GeneralInjected, IFilterManager
    {
        IContext appContext;

        [Inject]
        public IContext AppContext
        {
            get
            {
                return this.appContext;
            }

            set
            {
                this.appContext = value;
            }
        }

        /// <summary>
        /// Holds only the "TextMode=&lt;mode&gt;" substring rules that SetTextModeFilter adds, one
        /// per hidden mode.
        /// </summary>
        readonly List<FilterItem> textModeFilters;

        /// <summary>
        /// Stays null until the first build; ApplyFilters reads it as it stands and never rebuilds
        /// it.
        /// </summary>
        List<FilterItem> activeFilters;

        bool filtersDirty;

        public ObservableCollection<FilterItem> CustomFilterCollection
        {
            get ;
            private set ;
        }

        public FilterManager()
        {
            this.textModeFilters = new List<FilterItem>();
            // Settings must be loaded before the first build, because the build reads the official
            // and custom lists from them.
            GlobalConfig.Filter.Load();
            this.BuildFilterList();
            // The handler is attached after the collection is seeded from the settings, so filling
            // it at construction neither saves nor marks the list dirty.
            this.CustomFilterCollection =
                new ObservableCollection<FilterItem>(GlobalConfig.Filter.Config.CustomFilter);
            this.CustomFilterCollection.CollectionChanged += this.OnCustomFilterCollectionChanged;
            // The visual collection uses this delegate to filter comments it adds, matching them
            // against the last built list.
            this.AppContext.VisualItemCollection.AddFilter = this.ApplyFilters;
            EventHub.RegisterEventHandler<string>(@"AddCustomFilterRegex", this.OnAddCustomFilterRegex);
        }

        private void OnCustomFilterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, remove or move writes the whole collection back and saves it, but the
            // list is only rebuilt on the next build call.
            GlobalConfig.Filter.Config.CustomFilter = this.CustomFilterCollection.ToArray();
            GlobalConfig.Filter.Save();
            this.filtersDirty = true;
        }

        public async Task GetOfficialFilter(bool manual = false)
        {
            try
            {
                DateTime checkTime = DateTime.Now;
                // A manual call skips the interval check; an automatic one returns early until
                // enough whole days have passed.
                if (!manual
                    && ! this.LoopDayReached(checkTime))
                {
                    return;
                }

                {
                    List<FilterItem> loadedFilters = await ServiceFactory.FilterService.GetFilterItems();
                    GlobalConfig.Filter.Config.OfficialFilter = loadedFilters.ToArray();
                    // Stored as yyyy-MM-dd so LoopDayReached can parse it back. A failed download
                    // or parse is only logged, and LastDownload stays unchanged.
                    GlobalConfig.Filter.Config.LastDownload = checkTime.ToString(@"yyyy-MM-dd");
                    this.filtersDirty = true;
                    await this.ApplyFilterAndSave(this.AppContext.VisualItemCollection.VisualDmItems);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, @"OfficialFilter", @"DownloadFilterManager", 77);
            }
        }

        public Boolean LoopDayReached(DateTime now)
        {
            DateTime lastDownload = DateTime.Parse(GlobalConfig.Filter.Config.LastDownload);
            // TimeSpan.Days counts whole days only. With a 3-day interval and a last download 2
            // days and 23 hours ago, Days is 2, so the method returns false.
            if ((now - lastDownload).Days < GlobalConfig.Filter.Config.DownloadFilterLoopDays)
                return false;
            return true;
        }

        public Task ApplyFilterAndSave(IEnumerable<VisualDmItem> dmItems)
        {
            return TaskEx.Run(() =>
                {
                    // The list is flagged and rebuilt before saving and applying, so the comments
                    // are matched against the merged rules, with a settings change (the official
                    // filter switched on or off) included.
                    this.filtersDirty = true;
                    this.BuildFilterList();
                    GlobalConfig.Filter.Save();
                    this.ApplyFilters(dmItems);
                    this.OnFilterChanged();
                });
        }

        void BuildFilterList()
        {
            // The merged list is rebuilt only on first use or after a source changed. The flag is
            // cleared before rebuilding, so a change flagged during the rebuild triggers another
            // rebuild later. The new list is filled aside and put in place when complete, since
            // ApplyFilters may be reading the current one on another thread.
            if (this.activeFilters == null || this.filtersDirty)
            {
                this.filtersDirty = false;
                List<FilterItem> filters = new List<FilterItem>();
                if (!GlobalConfig.Filter.Config.DisableOfficialFilter)
                {
                    filters.AddRange(GlobalConfig.Filter.Config.OfficialFilter);
                }

                filters.AddRange(GlobalConfig.Filter.Config.CustomFilter);
                filters.AddRange(this.textModeFilters);

                // Blank rules are dropped, since an empty substring would be found in every
                // comment and hide them all.
                filters.RemoveAll(a => string.IsNullOrWhiteSpace(a.FilterString));
                filters.Where(a => a.IsRegex).ToList().ForEach(a =>
                    {
                        try
                        {
                            // Matching ignores case. A pattern that fails to compile is logged,
                            // and its item falls back to plain substring matching.
                            a.RegexObject = new Regex(a.FilterString, RegexOptions.IgnoreCase);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning(ex, "BadRegex", "DownloadFilterManager", 126);
                            a.IsRegex = false;
                            a.RegexObject = null;
                        }
                    });
                this.activeFilters = filters;
            }
        }

        void ApplyFilters(IEnumerable<VisualDmItem> dmItems)
        {
            foreach (VisualDmItem vdmItem in dmItems)
            {
                // The ignored flag is reset first, so a comment that no rule matches any more
                // becomes visible again.
                vdmItem.Ignored = false;
                foreach (FilterItem filterItem in this.activeFilters)
                {
                    // The first matching rule hides the comment. A regex rule that does not match
                    // the message is still tested as a substring against the comment's full text.
                    if (filterItem.IsRegex && filterItem.RegexObject.IsMatch(vdmItem.Message))
                    {
                        vdmItem.Ignored = true;
                        break;
                    }

                    // The substring test runs on the item's ToString text rather than only the
                    // message, so rules such as "TextMode=<mode>" can match.
                    if (vdmItem.ToString()
                            .IndexOf(filterItem.FilterString, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        vdmItem.Ignored = true;
                        break;
                    }
                }
            }
        }

        public event EventHandler FilterChanged;

        protected virtual void OnFilterChanged()
        {
            if (this.FilterChanged != null)
            {
                this.FilterChanged(this, EventArgs.Empty);
            }
        }

        public Task SetTextModeFilter(IEnumerable<VisualDmItem> dmItems, TextMode mode, Boolean enabled)
        {
            return TaskEx.Run(async () =>
                {
                    String filterString = "TextMode=" + mode.ToString();
                    Boolean alreadyIn = this.textModeFilters.Any(a => a.FilterString.Equals(filterString));
                    // Enabling a mode removes its hide rule, and disabling it adds one. Both
                    // branches rebuild and reapply only when the list actually changed, so
                    // repeated calls with the same state do nothing.
                    if (enabled)
                    {
                        if (alreadyIn)
                        {
                            this.textModeFilters.RemoveAll(a => a.FilterString.Equals(filterString));
                            this.filtersDirty = true;
                            await this.ApplyFilterAndSave(dmItems);
                        }
                    }
                    else
                    {
                        if (!alreadyIn)
                        {
                            this.textModeFilters.Add(
                                new FilterItem()
                                {
                                    FilterString = filterString,
                                    IsRegex = false,
                                });
                            this.filtersDirty = true;
                            await this.ApplyFilterAndSave(dmItems);
                        }
                    }
                });
        }

        private Task OnAddCustomFilterRegex(String regex)
        {
            FilterItem filterItem = new FilterItem()
            {
                FilterString = regex,
                IsRegex = true,
            };
            // FilterItemComparer decides what counts as a duplicate. Adding triggers the
            // collection handler, which saves the settings before the filters are reapplied.
            if (!this.CustomFilterCollection.Contains(filterItem, new FilterItemComparer()))
                this.CustomFilterCollection.Add(filterItem);
            return ApplyFilterAndSave(this.AppContext.VisualItemCollection.VisualDmItems);
        }
    }
}
