/*
 * Backs the filter settings page by keeping an editable copy of the custom filter list separate
 * from the filter manager's own collection until the user saves. Save copies the non-blank,
 * de-duplicated entries back, applies them to the context's visual items, then reloads the
 * editable copy through Reset. Export runs Save first, so the written file matches what was
 * stored. Import parses an XML filter file into the editable list only and leaves it unsaved. The
 * official-filter switch and the update command write to GlobalConfig.Filter straight away.
 */
using FirstFloor.ModernUI.Presentation;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.Acplay.Client.Model;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using Torlatro.Log;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using Zensatec.ClientModel;
using Zensatec.Configuration;
using System.Xml.Linq;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    public class FilterViewModel : InjectedNotifyPropertyChanged
    {
        private bool _enableOfficialFilter;
        private string _lastUpdateTime;
        private bool _isUpdatingFilter;
        private IFilterManager _filterManager;
        private IContext _currentContext;
        private ObservableCollection<FilterItem> _filterItems;
        private ICommand _saveCommand;
        private ICommand _resetCommand;
        private ICommand _updateFilterCommand;
        private ICommand _exportFilterCommand;
        private ICommand _importBilibiliFilterCommand;

        [Inject]
        public IFilterManager FilterManager
        {
            get { return _filterManager; }
            set { _filterManager = value; }
        }

        [Inject]
        public IContext CurrentContext
        {
            get { return _currentContext; }
            set { _currentContext = value; }
        }

        public FilterViewModel()
        {
            // The editable list starts as a copy of the manager's collection, so FilterManager
            // must already be set when this body runs; edits made here do not touch the manager
            // until Save.
            FilterItems = new ObservableCollection<FilterItem>(FilterManager.CustomFilterCollection);
            SaveCommand = new RelayCommand(async (d) =>
            {
                // Clearing first makes the stored list an exact replacement of the edited one
                // rather than a merge.
                FilterManager.CustomFilterCollection.Clear();
                // Blank entries are dropped, and for duplicates judged by FilterItemComparer only
                // the first is kept; for example ["a", " ", "a"] is stored as just ["a"].
                FilterItems.Where(m => !string.IsNullOrWhiteSpace(m.FilterString)).Distinct(new FilterItemComparer()).ToList().ForEach(FilterManager.CustomFilterCollection.Add);
                // Everything before this await runs synchronously when the command executes, so
                // the manager's collection is already refilled when Execute returns.
                await FilterManager.ApplyFilterAndSave(CurrentContext.VisualItemCollection.VisualDmItems);
                // Reloading after the apply makes the page show exactly what was kept.
                ResetCommand.Execute(default(object));
            });
            ResetCommand = new RelayCommand((d) =>
            {
                // Any unsaved edits in FilterItems are discarded here.
                GlobalConfig.Filter.Load();
                FilterItems.Clear();
                FilterManager.CustomFilterCollection.ToList().ForEach(FilterItems.Add);
            });
            UpdateFilterCommand = new RelayCommand((d) =>
            {
                // The flag is cleared in the continuation below, which runs whether the download
                // succeeds or fails, so the busy state does not stay on.
                IsUpdatingFilter = true;
                FilterManager.GetOfficialFilter(true).ContinueWith(_ =>
                {
                    // The continuation may run off the UI thread, so the property changes are
                    // marshalled to the dispatcher.
                    DispatchHelper.BeginInvoke(() =>
                    {
                        LastUpdateTime = GlobalConfig.Filter.Config.LastDownload;
                        IsUpdatingFilter = false;
                    }, DispatcherPriority.Normal);
                });
            });
            ImportBilibiliFilterCommand = new RelayCommand((d) =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = "弹幕过滤器文档(*.xml)|*.xml"
                };
                // A cancelled dialog yields false, so no file is read.
                if (openFileDialog.ShowDialog().Value)
                {
                    try
                    {
                        XDocument doc = XDocument.Load(openFileDialog.FileName);
                        var strList = doc.Element("dmConfig").Elements("filter").Select(m => m.Value).ToList();
                        strList.ForEach((a) =>
                        {
                            // Entries of two characters or fewer, such as a bare "k=", carry no
                            // pattern and are skipped; entries with any other prefix are also
                            // ignored.
                            if (a.Length <= 2) return;
                            // "k=" entries are kept as regex, so "k=ab+c" becomes the pattern
                            // "ab+c" with IsRegex true.
                            if (a.StartsWith("k="))
                            {
                                FilterItems.Add(new FilterItem()
                                {
                                    FilterString = a.Substring(2,a.Length - 2),
                                    IsRegex = true
                                });
                            }
                            else if (a.StartsWith("r="))
                            {
                                // "r=" entries get a leading "^" but are stored as non-regex, so
                                // "r=abc" becomes "^abc" with IsRegex false.
                                FilterItems.Add(new FilterItem()
                                {
                                    FilterString = @"^" + a.Substring(2,a.Length - 2),
                                    IsRegex = false
                                });
                            }
                            else if (a.StartsWith("p="))
                            {
                                // "p=" entries become plain text with the prefix removed, so
                                // "p=abc" becomes "abc".
                                FilterItems.Add(new FilterItem()
                                {
                                    FilterString = a.Substring(2, a.Length - 2),
                                    IsRegex = false
                                });
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // A file that is not XML or lacks the expected structure is logged rather
                        // than shown to the user. Items added before the error stay in the list.
                        Logger.Warning(e,"FilterView","ImportBilibiliFilterError");
                    }
                }
            });
            ExportFilterCommand = new RelayCommand((a) =>
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "弹弹Play弹幕过滤器文档(*.xml)|*.xml";
                // A cancelled dialog skips both the save and the export.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    // Saving first makes the export reflect the current edits, filtered and
                    // de-duplicated in the same way.
                    SaveCommand.Execute(default(object));
                    XDocument doc = new XDocument(new XElement("dmConfig"));
                    FilterManager.CustomFilterCollection.ToList().ForEach((fi) =>
                    {
                        XElement root = doc.Element("dmConfig");
                        if (root != null)
                        {
                            // Regex items are written with "k=" and plain items with "p=", the
                            // prefixes that the import reads back. Every entry is marked as default.
                            root.Add(new XElement("filter",
                                new XAttribute("default", true),
                                fi.IsRegex ? new XText("k=" + fi.FilterString) : new XText("p=" + fi.FilterString)));
                        }
                    });
                    // Writing to the chosen path replaces any existing file there.
                    doc.Save(dlg.FileName);
                }
            });
            LastUpdateTime = GlobalConfig.Filter.Config.LastDownload;
            // Assigning through the setter instead of the field also saves the config and applies
            // the filter once when the view model is built.
            EnableOfficialFilter = !GlobalConfig.Filter.Config.DisableOfficialFilter;
        }

        public ObservableCollection<FilterItem> FilterItems
        {
            get { return _filterItems; }
            set { _filterItems = value; }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set { _saveCommand = value; }
        }

        public ICommand ResetCommand
        {
            get { return _resetCommand; }
            set { _resetCommand = value; }
        }

        public ICommand UpdateFilterCommand
        {
            get { return _updateFilterCommand; }
            set { _updateFilterCommand = value; }
        }

        public ICommand ExportFilterCommand
        {
            get { return _exportFilterCommand; }
            set { _exportFilterCommand = value; }
        }

        public ICommand ImportBilibiliFilterCommand
        {
            get { return _importBilibiliFilterCommand; }
            set { _importBilibiliFilterCommand = value; }
        }

        /// <summary>
        /// 获取或设置一个值该值指示是否启用官方过滤器
        /// </summary>
        public bool EnableOfficialFilter
        {
            get { return _enableOfficialFilter; }
            set
            {
                _enableOfficialFilter = value;
                OnPropertyChanged(() => EnableOfficialFilter);
                // The config stores the inverse flag, so enabling writes DisableOfficialFilter =
                // false before saving and re-applying.
                GlobalConfig.Filter.Config.DisableOfficialFilter = !_enableOfficialFilter;
                GlobalConfig.Filter.Save();
                //应用过滤器
                FilterManager.ApplyFilterAndSave(CurrentContext.VisualItemCollection.VisualDmItems);
            }
        }
        /// <summary>
        /// 最后一次更新官方过滤器的时间
        /// </summary>
        public string LastUpdateTime
        {
            get { return _lastUpdateTime; }
            set
            {
                _lastUpdateTime = value;
                OnPropertyChanged(() => LastUpdateTime);
            }
        }

        /// <summary>
        /// 当前是否正在更新官方过滤器
        /// </summary>
        public bool IsUpdatingFilter
        {
            get { return _isUpdatingFilter; }
            set
            {
                _isUpdatingFilter = value;
                OnPropertyChanged(() => IsUpdatingFilter);
            }
        }
    }
}
