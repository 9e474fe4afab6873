/*
 * Hosts an embedded web browser for browsing pages, and turns clicks on magnet or torrent links
 * into download tasks. Every navigation passes through Web_OnNavigating, which asks UrlParser
 * whether the address is a download. If it is, the page load is cancelled and the link goes to the
 * event hub; a torrent is first fetched into a temp file. Other navigations go ahead and update
 * the address box. New-window requests are folded into the same browser, and the toolbar buttons
 * and address box drive back, forward, home and typed navigation.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Torlatro.Acplay.ClientLibrary.Tool;
using Torlatro.DownloadCenter.Browser.Helper;
using Torlatro.EventService;
using Torlatro.EventService.Event;

namespace Torlatro.DownloadCenter.Browser
{
    public partial class BrowserWindow
    {
        /// <summary>
        /// Start page, loaded on construction and by the home button.
        /// </summary>
        private const string HOME_PAGE = "http://share.dmhy.org/cms/page/name/programme.html";

        /// <summary>
        /// Created only outside the designer; it raises NewWindow for the hosted browser and is
        /// disconnected on close.
        /// </summary>
        private readonly WebBrowserHelper m_webBrowserHelper;
        private readonly UrlParser m_parser = new UrlParser();

        public BrowserWindow()
        {
            InitializeComponent();
            // In the designer no helper is created and no page is loaded, so the design surface
            // does not start browsing.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_webBrowserHelper = new WebBrowserHelper(web);
                m_webBrowserHelper.NewWindow += WebBrowserOnNewWindow;
                web.Source = new Uri(HOME_PAGE);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unsubscribe before disconnecting so no handler stays attached to the helper once the
            // window is closed.
            m_webBrowserHelper.NewWindow -= WebBrowserOnNewWindow;
            m_webBrowserHelper.Disconnect();
        }

        private void WebBrowserOnNewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // sender is used dynamically: the text of the document's focused element is taken as
            // the target address and loaded here, and the separate window is cancelled.
            dynamic browser = sender;
            var url = browser.Document.activeElement.ToString();
            web.Navigate(url);
            e.Cancel = true;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // An address that is not absolute is tried again with "http://" in front, as the
            // Enter key does; one that is still not a URI is not navigated to.
            Uri uri;
            if (Uri.TryCreate(AddressTextBox.Text, UriKind.Absolute, out uri) ||
                Uri.TryCreate("http://" + AddressTextBox.Text, UriKind.Absolute, out uri))
            {
                web.Navigate(uri);
            }
        }

        private async void Web_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // Shown for every navigation; for navigations the parser lets through, it is hidden
            // again in Web_OnLoadCompleted.
            progressBar.Visibility = Visibility.Visible;
            var urlAndResult = new UrlAndResult(e.Uri.ToString());
            // The VIP checkbox decides whether topic download pages are also turned into magnets;
            // an undetermined check state counts as off.
            if (m_parser.TryParse(urlAndResult, ParseVipCheckBox.IsChecked.GetValueOrDefault()))
            {
                // Cancelling keeps the browser on the current page, since the link is handled as a
                // download instead.
                e.Cancel = true;
                if (urlAndResult.IsMagnet)
                {
                    await EventHub.Enqueue("AddMagnetTask", urlAndResult.Result);
                }
                else if (urlAndResult.IsTorrent)
                {
                    try
                    {
                        string tempFile = await DownloadTorrent(urlAndResult.Result);
                        // The window stays hidden until the awaited AddBtTask enqueue finishes,
                        // and is then shown again.
                        Hide();
                        await EventHub.Enqueue("AddBtTask", tempFile);
                        Show();
                    }
                    catch
                    {
                        // Reached when the download, the file write or the enqueue throws.
                        new MessageBoxEvent("下载种子文件时出现错误，请重试。").Invoke();
                    }
                }
                progressBar.Visibility = Visibility.Hidden;
            }
            else
            {
                Console.WriteLine(e.Uri);
                // Only unhandled navigations update the address box, so it never shows a magnet or
                // torrent link.
                AddressTextBox.Text = e.Uri.ToString();
            }
        }

        private async Task<string> DownloadTorrent(string url)
        {
            // GZip and Deflate responses are decompressed before the bytes are written.
            var handler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
            using var client = HttpClientFactory.Default.GetHttpClient(handler);
            var buffer = await client.GetByteArrayAsync(url);
            // A new .torrent name in the temp folder; nothing else is created beside it.
            var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".torrent");
            // The path is returned for the task to use; this method does not delete the file.
            File.WriteAllBytes(tempFile, buffer);
            return tempFile;
        }

        private void Web_OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            progressBar.Visibility = Visibility.Hidden;
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Guarded so the button does nothing when there is no history to go back to.
            if (web.CanGoBack)
            {
                web.GoBack();
            }
        }

        private void ForwardButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (web.CanGoForward)
            {
                web.GoForward();
            }
        }

        private void HomeButton_OnClick(object sender, RoutedEventArgs e)
        {
            web.Navigate(HOME_PAGE);
        }

        private void AddressTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Repeats from a held Enter key are ignored, so one press navigates once.
            if (e.Key == Key.Enter && !e.IsRepeat)
            {
                var address = AddressTextBox.Text;
                if (!address.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) &&
                    !address.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    address = "http://" + address;
                }
                Uri uri;
                if (Uri.TryCreate(address, UriKind.Absolute, out uri))
                {
                    web.Navigate(uri);
                }
            }
        }

        /// <summary>
        /// 设置浏览器为静默模式
        /// </summary>
        private void BrowserWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reflection reaches the private ActiveX object behind the WPF WebBrowser and sets its
            // Silent property to true, which suppresses the browser's dialog boxes such as script
            // error prompts; if the field or object is missing, nothing is changed.
            FieldInfo fiComWebBrowser = web.GetType().GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object objComWebBrowser = null;
            if (fiComWebBrowser != null)
            {
                objComWebBrowser = fiComWebBrowser.GetValue(web);
            }
            if (objComWebBrowser != null)
            {
                objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser,
                new object[] { true });
            }
        }
    }
}
