/*
 * Toggles the bound TaskItem's selection on grid clicks and, for BitTorrent downloads, opens a
 * finished file by raising a LoadEvent, or a message box event when no file is complete.
 */
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.EventService.Event;
using Torlatro.EventService;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zensatec.BitTorrent;

namespace Torlatro.DownloadCenter
{
    /// <summary>
    ///     DownloadTask.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadTask : UserControl
    {
        public DownloadTask()
        {
            InitializeComponent();
        }

        private void MainGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DataContext must be a TaskItem; the cast throws otherwise.
            var dataItem = (TaskItem)DataContext;
            dataItem.IsSelected = !dataItem.IsSelected;
        }

        private async void PlayButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (((TaskItem)DataContext).Downloader is BitTorrentDownloader downloader) {
                // A file counts as finished only when every byte is downloaded.
                var fs = downloader.Files.Where(f => f.BytesDownloaded == f.Length).ToList();
                if (fs.Count == 0) {
                    await new MessageBoxEvent("没有找到已下载的视频文件", "", MessageBoxButton.OK).Invoke();
                } else if (downloader.Files.Count == 1 && fs.Count == 1){
                    var filePath = System.IO.Path.Combine(downloader.LocalPath, fs.First().FullPath);
                    await new LoadEvent(new[] { filePath }).Invoke();
                } else if (fs.Count >= 1) {
                    // Multi-file torrents sit in a Title-named folder; only the first finished
                    // file is loaded, even when several are complete.
                    var filePath = System.IO.Path.Combine( downloader.LocalPath, downloader.Title, fs.First().FullPath );
                    await new LoadEvent(new[] { filePath }).Invoke();
                }
            }
        }
    }
}
