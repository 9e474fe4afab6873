/*
 * Builds the state for a dialog that adds a torrent download: it loads a .torrent file, lists its
 * files with size, lowercase extension and a checked flag, and holds a save folder. The folder
 * starts as the desktop, is replaced by the path stored in a cache file if one exists, and is
 * written back to that file whenever the user picks a new folder. Three boolean options bulk-edit
 * the file checks when set true. Construction also posts the torrent's bytes, Base64-encoded, to a
 * remote magnet service without waiting for the result.
 */
namespace Torlatro.DownloadCenter
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Windows.Input;
    using FirstFloor.ModernUI.Presentation;
    using OctoTorrent.Common;
    using System.Net.Http;
    using Torlatro.Acplay.ClientLibrary.Tool;

    public class AddBtWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Cache file holding the last chosen folder, under the application's base directory; its
        /// whole text is the path.
        /// </summary>
        private readonly string m_pathFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", "path");

        private string m_taskName;

        private ObservableCollection<BtFile> m_files;

        private string m_savePath;

        private bool m_isCheckClear;

        private bool m_isCheckAll = true;

        private bool m_isCheckVideo;

        public AddBtWindowViewModel(string torrentFilePath)
        {
            // No exception is caught here, so anything Torrent.Load throws propagates out of the
            // constructor.
            var bcoTorrent = Torrent.Load(torrentFilePath);
            TaskName = bcoTorrent.Name;
            SavePath = GetDefaultSavePath();
            // Every file starts checked; FileType is the extension lowercased without its dot, so
            // "Movie.MKV" gives "mkv" and a file with no extension gives an empty string. FileName
            // and FilePath both take the torrent's full path.
            Files =
                new ObservableCollection<BtFile>(
                    bcoTorrent.Files.Select(
                        t =>
                        new BtFile()
                            {
                                FilePath = t.FullPath,
                                FileName = t.FullPath,
                                FileType =
                                    Path.GetExtension(t.FullPath).ToLowerInvariant().TrimStart(new[] { '.' }),
                                IsChecked = true,
                                FileSize = t.Length
                            }));
            ChangeSavePathCommand = new RelayCommand(_ =>
                {
                    var dialog =
                        new FolderBrowserDialog
                            {
                                Description = "选择保存文件夹",
                                SelectedPath = SavePath
                            };
                    // Any result other than Cancel is accepted, and the choice is saved to the
                    // cache file so the next dialog opens at the same folder.
                    if (dialog.ShowDialog() != DialogResult.Cancel)
                    {
                        SavePath = dialog.SelectedPath;
                        File.WriteAllText(m_pathFile, SavePath);
                    }
                });
            // Runs after the default was set, so a stored path overrides the desktop; the stored
            // text is used as it is, without checking that the folder exists.
            if (File.Exists(m_pathFile))
            {
                SavePath = File.ReadAllText(m_pathFile);
            }

            var httpClient = HttpClientFactory.Default.GetHttpClient();
            // The upload is not awaited: the constructor returns at once, and the continuation
            // disposes the client whatever the outcome and only logs to the console when the task
            // did not run to completion.
            httpClient.PostAsync(
                "http://magnet-service.example/Magnet/Upload",
                new StringContent(Convert.ToBase64String(File.ReadAllBytes(torrentFilePath)))).ContinueWith(
                    t =>
                        {
                            httpClient.Dispose();
                            if (t.Status != TaskStatus.RanToCompletion)
                            {
                                Console.WriteLine("Upload faild");
                            }
                        });
        }

        private string GetDefaultSavePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        public string TaskName
        {
            get
            {
                return m_taskName;
            }

            set
            {
                m_taskName = value;
                OnPropertyChanged("TaskName");
            }
        }

        public ObservableCollection<BtFile> Files
        {
            get
            {
                return m_files;
            }

            set
            {
                m_files = value;
                OnPropertyChanged("Files");
            }
        }

        public string SavePath
        {
            get
            {
                return m_savePath;
            }

            set
            {
                m_savePath = value;
                OnPropertyChanged("SavePath");
            }
        }

        public ICommand ChangeSavePathCommand { get; set; }

        public bool IsCheckAll
        {
            get
            {
                return this.m_isCheckAll;
            }
            set
            {
                this.m_isCheckAll = value;
                OnPropertyChanged("IsCheckAll");
                // Only setting true checks every file; setting false leaves each file's check as
                // it is.
                if (this.m_isCheckAll)
                {
                    foreach (var file in this.Files)
                    {
                        file.IsChecked = this.m_isCheckAll;
                    }
                }
            }
        }

        public bool IsCheckClear
        {
            get
            {
                return this.m_isCheckClear;
            }
            set
            {
                this.m_isCheckClear = value;
                this.OnPropertyChanged("IsCheckClear");
                // Likewise only a true value acts, clearing every file's check.
                if (this.m_isCheckClear)
                {
                    foreach (var file in this.Files)
                    {
                        file.IsChecked = false;
                    }
                }
            }
        }

        public bool IsCheckVideo
        {
            get
            {
                return this.m_isCheckVideo;
            }
            set
            {
                this.m_isCheckVideo = value;
                this.OnPropertyChanged("IsCheckVideo");
                if (this.m_isCheckVideo)
                {
                    var videos = new string[] { "mp4", "mkv", "avi", "rmvb", "vob" };
                    // Any is used as a loop: the lambda always returns false, so every file is
                    // visited and left checked only if its extension is one of the five video
                    // types, e.g. "mkv" checked, "srt" unchecked.
                    this.Files.Any(
                        f =>
                        {
                            f.IsChecked = videos.Contains(f.FileType);
                            return false;
                        });
                }
            }
        }
    }
}
