/*
 * Holds the state for a dialog that turns a magnet link into a local .torrent file. The link comes
 * from the constructor argument, else from clipboard text starting with "magnet:", or later from
 * the paste command. ParseUrl sends the link to a remote magnet service, saves the returned bytes
 * to a temp file exposed through TorrentFilePath, then runs CloseAction; failures show message
 * boxes and leave the dialog open.
 */
namespace Torlatro.DownloadCenter
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using FirstFloor.ModernUI.Presentation;
    using Torlatro.EventService;
    using Torlatro.EventService.Event;
    using OctoTorrent;
    using System.Net.Http;
    using Torlatro.Acplay.ClientLibrary.Tool;

    public class AddMagnetWindowViewModel : NotifyPropertyChanged
    {
        private bool m_isBusy;

        private string m_magnetUrl;

        public AddMagnetWindowViewModel(string url = null)
        {
            ParseUrlCommand = new RelayCommand(this.ParseUrl);
            PasteCommand = new RelayCommand(_ =>
                {
                    if (Clipboard.ContainsText())
                    {
                        MagnetUrl = Clipboard.GetText();
                    }
                });
            // A non-blank argument wins over the clipboard; clipboard text is taken only if it is
            // a magnet link, whereas the paste command takes any text.
            if (!string.IsNullOrWhiteSpace(url))
            {
                MagnetUrl = url;
            }
            else if (Clipboard.ContainsText())
            {
                var text = Clipboard.GetText();
                if (text.StartsWith("magnet:"))
                {
                    MagnetUrl = text;
                }
            }
        }

        public string MagnetUrl
        {
            get
            {
                return m_magnetUrl;
            }

            set
            {
                m_magnetUrl = value;
                OnPropertyChanged("MagnetUrl");
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_isBusy;
            }

            set
            {
                m_isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public ICommand ParseUrlCommand { get; set; }

        public ICommand PasteCommand { get; set; }

        public string TorrentFilePath { get; set; }

        /// <summary>
        /// AddMagnetWindow sets this to close itself with DialogResult true; when it is null, a
        /// successful parse only writes the file.
        /// </summary>
        public Action CloseAction { get; set; }

        private async void ParseUrl(object obj)
        {
            // A blank link returns before IsBusy is set, so nothing is sent and no message is
            // shown.
            if (String.IsNullOrWhiteSpace(MagnetUrl))
            {
                return;
            }
            IsBusy = true;
            try
            {
                MagnetUrl = MagnetUrl.Trim();
                // Building the MagnetLink before the request supplies the info hash whose hex form
                // names the saved file.
                var magnetLink = new MagnetLink(MagnetUrl);
                Console.WriteLine(magnetLink.InfoHash.ToHex());
                using var httpClient = HttpClientFactory.Default.GetHttpClient();
                httpClient.Timeout = TimeSpan.FromMinutes(3);
                using var getTorrentResponse = await httpClient.GetAsync("http://magnet-service.example/Magnet/Parse?magnet=" + Uri.EscapeDataString(MagnetUrl));
                if (getTorrentResponse.IsSuccessStatusCode)
                {
                    var torrentFile = await getTorrentResponse.Content.ReadAsByteArrayAsync();
                    // The same link always maps to the same temp path, so parsing it again
                    // overwrites the earlier file.
                    TorrentFilePath = Path.Combine(Path.GetTempPath(), magnetLink.InfoHash.ToHex() + ".torrent");
                    File.WriteAllBytes(TorrentFilePath, torrentFile);
                    if (CloseAction != null)
                    {
                        CloseAction();
                    }
                }
                else
                {
                    await new MessageBoxEvent("暂时无法搜索到此磁力链相关的信息", "Magnet解析失败", MessageBoxButton.OK).Invoke(null);
                }
            }
            catch (FormatException)
            {
                // A FormatException from any step is reported as a malformed link; other
                // exceptions show their message.
                new MessageBoxEvent("输入的磁力链不正确", "Magnet解析错误", MessageBoxButton.OK).Invoke(null);
            }
            catch (Exception e)
            {
                new MessageBoxEvent("解析磁力链时出现错误:" + Environment.NewLine + e.Message, "Magnet解析错误", MessageBoxButton.OK).Invoke(null);
            }
            // Reached after success, a failed status or a caught exception, since each catch falls
            // through to here.
            IsBusy = false;
        }
    }
}
