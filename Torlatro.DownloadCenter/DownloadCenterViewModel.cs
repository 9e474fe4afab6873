/*
 * Keeps the list of torrent download tasks behind the download center window, together with their
 * commands and saved state. At construction every engine is set up, tasks saved in Cache/task.xml
 * are rebuilt from their backed-up .torrent files, and a one-second timer starts copying
 * downloader figures into each task item. Adding a task runs a dialog, creates and starts a
 * downloader, copies the torrent into the cache, and rewrites task.xml. Deleting a task stops it,
 * unregisters it from the engine and rewrites the file. Downloader state events and timer ticks
 * touch task items only through the UI dispatcher.
 */
using Zensatec.BitTorrent;
using Zensatec.Download;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using Torlatro.DownloadCenter.Browser;
using Torlatro.EventService;
using Torlatro.EventService.Event;
using Torlatro.Injection.ModernUI;
using Microsoft.Win32;
using OctoTorrent;
using OctoTorrent.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Torlatro.DownloadCenter
{
    public class DownloadCenterViewModel : InjectedNotifyPropertyChanged
    {
        /// <summary>
        /// Engines are tried in order, and the first whose CheckValid accepts a torrent file
        /// creates its downloader.
        /// </summary>
        private readonly Collection<IDownloadEngine> m_engines = new Collection<IDownloadEngine>()
        {
            new BitTorrentEngine()
        };

        private IDownloadEngine m_btEngine;

        private readonly Timer m_refreshTimer;
        
        /// <summary>
        /// Tasks keyed by the engine's GetIdentify value for the torrent file. The same key names
        /// the backup torrent under Cache/Torrents and finds a task again when its downloader
        /// reports a state change.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskItem> m_tasks = new ConcurrentDictionary<string, TaskItem>();

        /// <summary>
        /// Cache folder under the application folder, holding task.xml and the Torrents backup
        /// folder.
        /// </summary>
        private readonly string m_workingFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache");   

        /// <summary>
        /// 0: 全部, 1: 下载中, 2: 已完成
        /// </summary>
        private int m_selectedFolder;

        /// <summary>
        /// 选中的下载任务
        /// </summary>
        private ObservableCollection<TaskItem> m_selectedTaskItem;

        /// <summary>
        /// 总下载速度
        /// </summary>
        private long m_totalDownloadSpeed;

        /// <summary>
        /// 界面显示的任务列表
        /// </summary>
        private ObservableCollection<TaskItem> m_taskCollectionOnUI;

        public DownloadCenterViewModel(Dictionary<string, string> settings)
        {
            settings = settings ?? new Dictionary<string, string>();

            // Engines must be initialised before LoadAllTasks, because loading asks them to create
            // downloaders for the saved tasks.
            foreach (var engine in m_engines)
            {
                engine.Initialize(m_workingFolder, settings);
            }
            
            // 这里需要注意！！！不要用String.Contains去判断engine类型
            m_btEngine = m_engines.First();

            // 读入已添加的下载任务
            LoadAllTasks();
            // The timer starts after loading, so its first tick, one second later, already sees
            // the restored tasks.
            m_refreshTimer = new Timer(RefreshUI, null, 1000, 1000);

            m_taskCollectionOnUI = new ObservableCollection<TaskItem>(FilterTasks());

            OpenBrowserCommand = new RelayCommand(OpenBrowser);
            AddBtTaskCommand = new RelayCommand(AddBtTask);
            AddMagnetTaskCommand = new RelayCommand(AddMagnetTask);
            StartCommand = new RelayCommand(StartTask);
            PauseCommand = new RelayCommand(PauseTask);
            DeleteCommand = new RelayCommand(DeleteTask);
            // Other components add tasks by URL or path through the event hub. The magnet handler
            // queues the work on the dispatcher and returns at once, while the torrent handler
            // waits for it. Both report completion straight away with a finished task.
            EventHub.RegisterEventHandler<string>("AddMagnetTask", url =>
            {
                DispatchHelper.BeginInvoke(() => AddMagnetTask(url), DispatcherPriority.Normal);
                return TaskEx.FromResult(0);
            });
            EventHub.RegisterEventHandler<string>("AddBtTask", url =>
            {
                DispatchHelper.Invoke(() => AddBtTask(url), DispatcherPriority.Normal);
                return TaskEx.FromResult(0);
            });
        }

        #region Bindable Properties

        public ICommand OpenBrowserCommand { get; set; }

        public ICommand AddBtTaskCommand { get; set; }

        public ICommand AddMagnetTaskCommand { get; set; }

        public ICommand StartCommand { get; set; }

        public ICommand PauseCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ObservableCollection<TaskItem> TaskCollectionOnUI
        {
            get { return m_taskCollectionOnUI; }
            // The setter swaps in a whole new collection and raises the change, so the bound list
            // rebuilds rather than receiving item-level notifications.
            set
            {
                m_taskCollectionOnUI = value;
                OnPropertyChanged("TaskCollectionOnUI");
            }
        }

        public long TotalDownloadSpeed
        {
            get { return m_totalDownloadSpeed; }
            set
            {
                // Set on every timer tick while the timer runs, so a change is raised each second
                // even when the value is unchanged.
                m_totalDownloadSpeed = value;
                OnPropertyChanged("TotalDownloadSpeed");
            }
        }

        public int SelectedFolder
        {
            get { return m_selectedFolder; }
            set
            {
                m_selectedFolder = value;
                OnPropertyChanged("SelectedFolder");
            }
        }
        #endregion

        public void PauseRefreshTimer()
        {
            // Stops the callbacks without disposing the timer, so ResumeRefreshTimer can restore
            // the one-second period.
            m_refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void ResumeRefreshTimer()
        {
            m_refreshTimer.Change(1000, 1000);
        }

        private void RefreshUI(Object state)
        {
            // The timer callback runs on a thread-pool thread, so the update is run on the UI
            // thread's dispatcher.
            DispatchHelper.Invoke(() =>
            {
                long totalSpeed = 0;

                foreach (var task in m_tasks.Values)
                {
                    // Only downloading tasks are refreshed. Paused, stopped or
                    // finished tasks keep the last values written to them.
                    if (task.Downloader.State == DownloadState.Downloading)
                    {
                        task.DownloadedBytes = task.Downloader.TotalDownloaded;
                        task.DownloadSpeed = task.Downloader.DownloadSpeed;
                        totalSpeed += task.DownloadSpeed;
                        if (task.DownloadSpeed > 0)
                        {
                            // Seconds left are the remaining bytes over the current speed. For
                            // example, a 3,000,000-byte task with 2,000,000 bytes done at 50,000
                            // bytes per second gives 1,000,000 / 50,000 = 20.
                            task.RemainTime = Convert.ToInt64(TimeSpan.FromSeconds(
                                (task.TotalBytes - task.DownloadedBytes) / task.DownloadSpeed).TotalSeconds);
                        }
                        else
                        {
                            // 无限
                            task.RemainTime = -1;
                        }
                        task.Progress = task.Downloader.Progress;
                    }
                }

                TotalDownloadSpeed = totalSpeed;
            });
        }

        private List<TaskItem> FilterTasks()
        {
            var filter = SelectedFolder;
            var filterTasks = m_tasks.Values.ToList();
            return filterTasks;
        }

        private void OpenBrowser(object obj)
        {
            var browserWindow = new BrowserWindow();
            browserWindow.ShowDialogEx();
        }

        public void AddBtTask(object o)
        {
            var fileName = o as string;
            // A path to an existing file, such as one passed through the event hub, skips the file
            // picker. Any other argument, including null from a button, opens the picker instead.
            if (fileName != null && File.Exists(fileName))
            {
                AddTorrentTask(fileName);
                return;
            }

            var dialog = new OpenFileDialog {Filter = "种子文件|*.torrent"};
            if (dialog.ShowDialog() != true)
                return;

            var filePath = dialog.FileName;
            AddTorrentTask(filePath);
        }

        private void AddTorrentTask(string torrentFilePath)
        {
            // The cast assumes the accepting engine is a BitTorrentEngine, which is the only
            // engine the list holds.
            var engine =
                (BitTorrentEngine) m_engines.FirstOrDefault(e => e.CheckValid(torrentFilePath));
            if (engine == null)
                throw new Exception("Cannot find BT engine");

            var id = engine.GetIdentify(torrentFilePath);
            // A torrent whose id is already present is refused before any dialog opens, so the
            // same torrent cannot be added twice.
            if (m_tasks.ContainsKey(id))
            {
                new MessageBoxEvent("已添加过此任务", "", MessageBoxButton.OK).Invoke();
                return;
            }

            // 显示

            var viewModel = new AddBtWindowViewModel(torrentFilePath);
            var addBtWindow = new AddBtWindow(viewModel);
            if (addBtWindow.ShowDialogEx() != true)
                return;

            // Unchecked files are joined by "|" into the ignore list. For example, with movie.mkv
            // checked and readme.txt and sample.mkv unchecked, the list is
            // "readme.txt|sample.mkv". An empty string means every file is downloaded.
            var ignoreFiles = string.Join("|", viewModel.Files.Where(f => !f.IsChecked).Select(f => f.FilePath));

            // 建任务
            var downloader = engine.CreateDownloader(torrentFilePath, viewModel.SavePath, new Dictionary<string, string>
            {
                {"Ignore", ignoreFiles}
            });

            // 保存 .torrent 文件备份
            var torrentsfolder = Path.Combine(m_workingFolder, "Torrents");
            // LoadAllTasks rebuilds downloaders only from this copy, named by id. Without it the
            // task cannot be restored after a restart, even if the original torrent is moved or
            // deleted. An older copy with the same id is overwritten.
            var backupTorrentFilePath = Path.Combine(torrentsfolder, id + ".torrent");
            if (!Directory.Exists(torrentsfolder))
                Directory.CreateDirectory(torrentsfolder);
            File.Copy(torrentFilePath, backupTorrentFilePath, true);

            var item = new TaskItem(downloader)
            {
                Id = id,
                Title = downloader.Title,
                TotalBytes = downloader.TotalLength,
                SavePath = downloader.LocalPath,
                Ignore = ignoreFiles
            };
            // The handler is attached before Start, so the first state change the downloader
            // raises already reaches the task item.
            item.Downloader.DownloadStateChanged += DownloaderStateChanged;
            m_tasks[item.Id] = item;
            // The task list is saved before the download starts, so the task survives a restart
            // even if starting it fails.
            SaveAllTasks();

            item.Downloader.Start();

            RefreshTasksOnUI();
        }
        
        private void AddMagnetTask(object o)
        {
            var magnetUrl = o as string;

            // The dialog is expected to produce a torrent file path for the magnet link, which
            // then follows the same path as an ordinary torrent file.
            var viewModel = new AddMagnetWindowViewModel(magnetUrl);
            var dialog = new AddMagnetWindow(viewModel);
            if (dialog.ShowDialogEx() != true)
                return;

            AddTorrentTask(viewModel.TorrentFilePath);
        }

        private void StartTask(object o)
        {
            var currentTask = o as TaskItem;
            // A TaskItem passed as the command parameter acts alone. Otherwise every task marked
            // IsSelected is used, and an empty selection does nothing.
            var selectedTasks = currentTask != null
                ? new[] {currentTask}
                : m_tasks.Values.Where(ti => ti.IsSelected)
                    .ToArray();

            foreach (var task in selectedTasks)
            {
                task.Downloader.Start();
            }
        }

        private void PauseTask(object o)
        {
            var currentTask = o as TaskItem;
            var selectedTasks = currentTask != null
                ? new[] {currentTask}
                : m_tasks.Values.Where(ti => ti.IsSelected)
                    .ToArray();

            foreach (var task in selectedTasks)
            {
                task.Downloader.Pause();
            }
        }

        /// <summary>
        /// This is async void because it is a command handler. It waits for the user to answer the
        /// confirmation before changing anything.
        /// </summary>
        private async void DeleteTask(object o)
        {
            var currentTask = o as TaskItem;
            var selectedTasks = currentTask != null
                ? new[] {currentTask}
                : m_tasks.Values.Where(ti => ti.IsSelected)
                    .ToArray();

            if (!selectedTasks.Any())
                return;

            var e = new MessageBoxEvent("删除下面这些任务？任务删除后不可恢复。" + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, selectedTasks.Select(t => t.Title)), "删除下载任务", MessageBoxButton.YesNo);
            await e.Invoke();

            // Only an explicit No cancels the deletion.
            if (e.MessageBoxResult == MessageBoxResult.No)
                return;

            foreach (var task in selectedTasks)
            {
                task.Downloader.Stop();
                TaskItem removedTask;
                // The task is removed before its state-change event can be handled on the
                // dispatcher, so DownloaderStateChanged skips it.
                m_tasks.TryRemove(task.Id, out removedTask);

                m_btEngine.UnRegister(task.Downloader);
            }

            SaveAllTasks();

            RefreshTasksOnUI();
        }

        private void SaveAllTasks()
        {
            var configFilePath = Path.Combine(m_workingFolder, "task.xml");
            var serializer = new XmlSerializer(typeof(List<TaskItem>));
            // FileMode.Create replaces any earlier task.xml, so the file holds exactly the tasks
            // in the dictionary at this moment.
            using (var fileStream = new FileStream(configFilePath, FileMode.Create))
            {
                serializer.Serialize(fileStream, m_tasks.Values.ToList());
            }
        }

        private void LoadAllTasks()
        {
            var configFilePath = Path.Combine(m_workingFolder, "task.xml");
            if (!File.Exists(configFilePath))
                return;
            var serializer = new XmlSerializer(typeof(List<TaskItem>));
            try
            {
                using (var fileStream = File.OpenRead(configFilePath))
                {
                    // Bad XML is written to the console by the catch below. A task that fails on its
                    // own, such as one with a missing torrent backup or no engine accepting the file,
                    // is written to the console and left out, and the remaining tasks still load.
                    var taskItems = (List<TaskItem>) serializer.Deserialize(fileStream);
                    taskItems.ForEach(t =>
                    {
                        try
                        {
                            var torrentFile = Path.Combine(m_workingFolder, "Torrents", t.Id + ".torrent");
                            // A task saved with no ignore list comes back with an empty one.
                            t.Ignore = t.Ignore ?? "";
                            // FirstOrDefault returns null when no engine accepts the file, and the
                            // call on null throws. That task alone is then left out.
                            t.Downloader = m_engines.FirstOrDefault(e=>e.CheckValid(torrentFile)).CreateDownloader(torrentFile, t.SavePath, new Dictionary<string, string>
                            {
                                {"Ignore", t.Ignore}
                            });
                            // Progress and byte counts come from the recreated downloader, not
                            // from the XML, so they reflect what is actually on disk.
                            t.Progress = t.Downloader.Progress;
                            t.DownloadedBytes = t.Downloader.TotalDownloaded;

                            t.Downloader.DownloadStateChanged += DownloaderStateChanged;
                            // No download resumes on its own after a restart. A task saved as
                            // downloading is shown as paused until the user starts it again.
                            if (t.State == DownloadState.Downloading)
                                t.State = DownloadState.Paused;
                            m_tasks[t.Id] = t;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Task {0} not loaded: {1}", t.Title, ex.Message);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Tasks not loaded: {0}", ex.Message);
            }
        }

        private void DownloaderStateChanged(object sender,
            DownloadStateChangedEventArgs downloadStateChangedEventArgs)
        {
            // The lookup depends on this value matching the key that engine.GetIdentify gave when
            // the task was added.
            var id = downloadStateChangedEventArgs.Downloader.GetIdentify();
            // This runs on whatever thread raised the event, so the state is set on the UI
            // thread's dispatcher. The ContainsKey check skips tasks that were already removed by
            // DeleteTask.
            DispatchHelper.Invoke(() =>
            {
                if (m_tasks.ContainsKey(id))
                {
                    m_tasks[id].State = downloadStateChangedEventArgs.NewState;
                }
            });
        }

        private void RefreshTasksOnUI()
        {
            // The view gets a fresh snapshot of all tasks. Callers run this after every add or
            // delete, so the UI list never picks up changes to the dictionary on its own.
            TaskCollectionOnUI = new ObservableCollection<TaskItem>(m_tasks.Values);
        }
    }
}
