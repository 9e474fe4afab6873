/*
 * Hosts the player's main window: it loads connection and appearance settings, hands file-type
 * checks to the frame helper manager, and reacts to hub events for video size, message boxes and
 * background images. Keyboard, drag-and-drop and close events are handled here, with dropped files
 * routed to playback, comment loading or subtitle loading. When the video size changes, the window
 * is resized to the video's size, clamped to the work area, and centred. A background timer keeps
 * the system and display awake. Closing enqueues a configuration save and then holds the closed
 * handler until that save's continuation clears a shared flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Acplay.Client.Properties;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.ClientLibrary.Provider;
using Zensatec.Configuration;
using Torlatro.EventService;
using Torlatro.Injection;
using System.Windows.Media.Effects;
using SysRectangle = System.Windows.Shapes.Rectangle;
using WinRectangle = System.Windows.Rect;
using FirstFloor.ModernUI.Windows;
using Zensatec.ClientModel;
using Torlatro.Injection.ModernUI;

namespace Torlatro.Acplay.Client
{
    public partial class MainWindow : InjectedModernWindow
    {
        /// <summary>
        /// Win32 call that sets the thread's execution-state flags; the timer below calls it again
        /// every 30 seconds.
        /// </summary>
        [DllImport("kernel32")]
        static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Kept in a field so the periodic keep-awake timer stays referenced for the window's
        /// lifetime.
        /// </summary>
        private Timer timer;
        
        /// <summary>
        /// True between an Alt key-down and its key-up, so OnHandleKeyPress can tell an Alt+F4
        /// combination apart from a lone F4.
        /// </summary>
        private bool isAltHolded;
        private MainWindowViewModel viewModel;

        /// <summary>
        /// Extensions are upper-cased here and the dropped file's extension is upper-cased before
        /// the lookup, so matching ignores case.
        /// </summary>
        private readonly IEnumerable<string> supportedVideoExtensions = 
            Properties.Resources.SupportedVideoExtensions.Split('|').Select(a=>a.ToUpper());

        private readonly IEnumerable<string> supportedSubExtensions =
            Properties.Resources.SupportedSubExtentions.Split('|').Select(a => a.ToUpper());

        /// <summary>
        /// Gate for PlayerVideoSizeChanged: the first accepted size sets it false, and later size
        /// events are ignored while it stays false.
        /// </summary>
        private bool isSizeApplied = true;

        /// <summary>
        /// Starts true and is cleared only by the continuation of the save started in
        /// MainWindow_OnClosing; MainWindowOnClosed polls it.
        /// </summary>
        private bool isTaskRunning = true;

        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        [Inject]
        public IPlayListManager PlayListManager { get; set; }

        [Inject]
        public ILoadManager LoadManager { get; set; }
        
        public MainWindow()
        {
            // Settings are loaded before the accent colour and font size are read from
            // GlobalConfig below.
            InitializeComponent();
            
            viewModel = new MainWindowViewModel();
            this.DataContext = viewModel;

            LoadConfig();

            // Makes relative paths resolve against the application folder, which
            // BackgroundImageChanged relies on when it calls Path.GetFullPath on the configured
            // image file.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            AppearanceManager.Current.AccentColor =
                Color.FromRgb(
                    GlobalConfig.Appearance.Config.ColorR,
                    GlobalConfig.Appearance.Config.ColorG,
                    GlobalConfig.Appearance.Config.ColorB);
            AppearanceManager.Current.FontSize = (FontSize)GlobalConfig.Appearance.Config.FontSize;

            // FrameHelperManager must already be set here, because it is dereferenced before the
            // constructor returns.
            FrameHelperManager.IsMediaFileSupported += IsMediaFileSupported;
            FrameHelperManager.IsCommentFileSupported = IsCommentFileSupported;
            FrameHelperManager.IsSubtitleFileSupported = IsSubtitleFileSupported;

            this.SetAsTop();

            #region Set up event listeners
            EventHub.RegisterEventHandler<System.Drawing.Size>(
                EventConstants.PlayerVideoSizeChanged, PlayerVideoSizeChanged);
            EventHub.RegisterEventHandler<Torlatro.EventService.Event.MessageBoxEvent>(EventConstants.MessageBoxRequested,
                this.MessageBoxRequested);
            EventHub.RegisterEventHandler<string>(EventConstants.BackgroundImageChanged,
                this.BackgroundImageChanged);
            #endregion
            // BackgroundImageChanged contains no await, so it finishes synchronously and Wait
            // returns at once without blocking the UI thread.
            BackgroundImageChanged(Properties.Resources.ConfigImagePrefix+GlobalConfig.Appearance.Config.BackgroundImageFile).Wait();

            // Due time 0 makes the first call immediate, then it repeats every 30000 ms.
            this.timer = new Timer(
                state =>
                {
                    // 阻止系统睡眠并保持显示器开启
                    //ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED = 0x80000003
                    SetThreadExecutionState(0x80000003);
                }, null, 0, 30000);
        }

        /// <summary>
        /// Shows a modal dialog and turns its nullable bool into a MessageBoxResult written back
        /// onto the event, so the sender reads the answer from the same object. The returned task
        /// is already complete.
        /// </summary>
        private Task MessageBoxRequested(Torlatro.EventService.Event.MessageBoxEvent arg)
        {
            var result = ModernDialog.ShowMessage(arg.Message, arg.Title, arg.MessageBoxButton);
            switch (arg.MessageBoxButton)
            {
                case MessageBoxButton.OK:
                    arg.MessageBoxResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    arg.MessageBoxResult = result == true ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    break;
                // Null (dialog dismissed) maps to Cancel, true to Yes and false to No.
                case MessageBoxButton.YesNoCancel:
                    {
                        if (result == null)
                            arg.MessageBoxResult = MessageBoxResult.Cancel;
                        if (result == true)
                            arg.MessageBoxResult = MessageBoxResult.Yes;
                        if (result == false)
                            arg.MessageBoxResult = MessageBoxResult.No;
                    }
                    break;
                case MessageBoxButton.YesNo:
                    arg.MessageBoxResult = result == true ? MessageBoxResult.Yes : MessageBoxResult.No;
                    break;
                // Button sets without a mapping above are rejected instead of leaving
                // MessageBoxResult unset.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return TaskEx.FromResult(0);
        }

        /// <summary>
        /// Example: "C:\a\ep1.ass" gives ".ass", trimmed to "ASS", then matched against the
        /// upper-cased list.
        /// </summary>
        private bool IsSubtitleFileSupported(string file)
        {
            return File.Exists(file) &&
                   supportedSubExtensions.Contains(Path.GetExtension(file).TrimStart('.').ToUpper());
        }

        private bool IsCommentFileSupported(string file)
        {
            // A comment file is accepted when it exists and the provider factory returns a
            // provider for its path.
            return File.Exists(file) && CommentProviderFactory.GetProviderFromUrl(file) != null;
        }

        private bool IsMediaFileSupported(string file)
        {
            return File.Exists(file) &&
                supportedVideoExtensions.Contains(Path.GetExtension(file).TrimStart('.').ToUpper());
        }

        /// <summary>
        /// A blank path restores the application's DefaultBackground resource. A path to a missing
        /// file leaves the current background unchanged. Otherwise a faint image (20% opacity),
        /// scaled to fill and anchored bottom-right, replaces the BackgroundImage resource.
        /// </summary>
        private async Task BackgroundImageChanged(string backgroundImagePath)
        {
            if (string.IsNullOrWhiteSpace(backgroundImagePath))
            {
                var defaultBackground = Application.Current.Resources["DefaultBackground"];
                this.Resources["BackgroundImage"] = defaultBackground;
                return;
            }
            if (!File.Exists(backgroundImagePath))
                return;

            this.Resources["BackgroundImage"] = new SysRectangle
            {
                Margin = new Thickness(0),
                Fill = new ImageBrush
                {
                    Opacity = 0.2,
                    Stretch = Stretch.UniformToFill,
                    AlignmentX = AlignmentX.Right,
                    AlignmentY = AlignmentY.Bottom,
                    ImageSource = new BitmapImage(new Uri(Path.GetFullPath(backgroundImagePath)))
                }
            };
        }

        /// <summary>
        /// When a proxy is enabled but the server or port cannot be parsed (for example, a
        /// non-numeric port), the warning is logged and the proxy stays as it was. The endpoint is
        /// assigned in every case.
        /// </summary>
        private void LoadConfig()
        {
            GlobalConfig.Connection.Load();
            if (GlobalConfig.Connection.Config.UseProxy)
            {
                try
                {
                    var webProxy = new System.Net.WebProxy(
                        GlobalConfig.Connection.Config.ProxyServer,
                        int.Parse(GlobalConfig.Connection.Config.ProxyPort));
                    ClientConfiguration.Current.Proxy = webProxy;
                }
                catch (Exception ex)
                {
                    Log.Logger.Warning(ex, "代理服务器解释错误，使用系统默认配置");
                }
            }
            ClientConfiguration.Current.EndPoint = GlobalConfig.Connection.Config.EndPoint;
        }

        /// <summary>
        /// Converts the video's pixel size to device-independent units, adds window chrome, scales
        /// the result to fit the work area and centres the window. Zero-sized reports are ignored.
        /// </summary>
        async Task PlayerVideoSizeChanged(System.Drawing.Size videoSize)
        {
            if (videoSize.Width == 0 || videoSize.Height == 0)
                return;

            if (!this.isSizeApplied)
                return;

            this.isSizeApplied = false;

            #region 求各种尺寸
            double maxHeight = SystemParameters.WorkArea.Height;
            double maxWidth = SystemParameters.WorkArea.Width;

            double DpiXRatio;
            double DpiYRatio;
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // Dividing by 96 gives the scale factor. At 144 DPI the ratio is 1.5, so a
                // 1920-pixel-wide video becomes 1280 units.
                DpiXRatio = g.DpiX / 96.0;
                DpiYRatio = g.DpiY / 96.0;
            }

            double currVideoWidth = videoSize.Width / DpiXRatio;
            double currVideoHeight = videoSize.Height / DpiYRatio;

            // Adds room for the border and title area. The extra height is larger when the main
            // menu is visible.
            currVideoWidth += 2;
            currVideoHeight += viewModel.IsMainMenuVisible ? 80 : 32;
            #endregion

            #region 限定尺寸
            //真实视频尺寸大于屏幕（显示器）尺寸  
            if (currVideoWidth > maxWidth && currVideoHeight > maxHeight)
            {
                //以高度比对，超出部分定义为倍数  
                double times_w_h = currVideoWidth / currVideoHeight;

                //比较此倍数与显示器尺寸倍数，如果大于，表示视频的横向已超出太多，需要对视频宽、高重定义  
                //反之，则只需对视频高度重新定义  
                double w_h_times = maxWidth / maxHeight;
                // Example at 96 DPI with the menu hidden: 1920x1080 becomes 1922x1112. In a
                // 1920x1040 work area, 1.728 is less than 1.846, so the else branch gives about
                // 1797.5x1040. The scaling applies to the padded size, not to the video alone.
                if (times_w_h >= w_h_times)
                {
                    //开始重定义视频高度（为什么不是宽度？因为在倍数大于显示器倍数的前提下，定义宽度才有效）  
                    currVideoHeight = currVideoHeight * maxWidth / currVideoWidth;
                    currVideoWidth = maxWidth;
                }
                else
                {
                    currVideoWidth = currVideoWidth * maxHeight / currVideoHeight;
                    currVideoHeight = maxHeight;
                }
            }
            else if (currVideoWidth > maxWidth && currVideoHeight <= maxHeight)
            {
                double times_w = currVideoWidth / maxWidth;
                currVideoHeight = currVideoHeight / times_w;
                currVideoWidth = maxWidth;
            }
            else if (currVideoWidth <= maxWidth && currVideoHeight > maxHeight)
            {
                double times_h = currVideoHeight / maxHeight;
                currVideoWidth = currVideoWidth / times_h;
                currVideoHeight = maxHeight;
            }
            #endregion

            #region 设定窗口尺寸并居中显示
            // Continuing the example, left is (1920 - 1797.5) / 2, about 61.2, and top is 0. Both
            // are then offset by the work area's origin.
            double left = (maxWidth - currVideoWidth) / 2;
            double top = (maxHeight - currVideoHeight) / 2;
            this.Left = left + SystemParameters.WorkArea.Left;
            this.Top = top + SystemParameters.WorkArea.Top;
            #endregion

            // When the size already matches within 0.01, Width is stepped away and back so it is
            // still reassigned.
            if (Math.Abs(Width - currVideoWidth) < 0.01 && Math.Abs(Height - currVideoHeight) < 0.01)
            {
                Width += 1;
                Width -= 1;
            }
            else
            {
                Width = currVideoWidth;
                Height = currVideoHeight;
            }
        }
        
        /// <summary>
        /// Alt+F4 closes the window and is not forwarded. Every other key, including the Alt press
        /// itself, goes on to the host key handler when one is set.
        /// </summary>
        void OnHandleKeyPress(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                isAltHolded = true;
            }
            else if(e.SystemKey == Key.F4)
            {
                if (isAltHolded)
                {
                    e.Handled = true;
                    Close();
                    return;
                }
            }
            FrameHelperManager.HostKeyDown?.Invoke(sender,e);
        }

        /// <summary>
        /// Accepts a drag only when it carries exactly one file that the media, comment or subtitle
        /// check accepts. Anything else shows the no-drop effect.
        /// </summary>
        private void DragOverOrEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true)) //FileDrop类型的文件
            {
                var filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (filenames.Length == 1)
                {
                    var file = filenames[0];
                    if (FrameHelperManager.IsMediaFileSupported(file) ||
                        FrameHelperManager.IsCommentFileSupported(file) ||
                        FrameHelperManager.IsSubtitleFileSupported(file))
                    {
                        e.Effects = DragDropEffects.All;
                        e.Handled = true;
                        return;
                    }
                }
            }
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Routes the first dropped file by type, checking media first, then comment, then
        /// subtitle. Only the media branch uses the full list, which becomes the new playlist.
        /// </summary>
        private async void MainWindowOnDrop(object sender, DragEventArgs e)
        {
            {
                var filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (filenames != null)
                {
                    var file = filenames[0];
                    if (FrameHelperManager.IsMediaFileSupported(file))
                    {
                        // The load and playlist reset are queued through DispatchHelper at Normal
                        // priority from a pool task.
                        await Task.Factory.StartNew(()=>
                            DispatchHelper.BeginInvoke(()=>
                            {
                            FrameHelperManager.LoadFile?.Invoke(file);
                            PlayListManager.ResetPlayList(filenames);
                        },System.Windows.Threading.DispatcherPriority.Normal));
                    }
                    else if (FrameHelperManager.IsCommentFileSupported(file))
                    {
                        // After the file loads, an event announces the new source, with a resource
                        // string as its payload.
                        await LoadManager.LoadCommentFile(file);
                        await EventHub.Enqueue(AcplayEventTypes.DanmakuSourceChanged, Properties.Resources.LoadFromCommandLine);
                    }
                    else if (FrameHelperManager.IsSubtitleFileSupported(file))
                    {
                        await LoadManager.LoadSubtitleFile(file);
                        await EventHub.Enqueue(AcplayEventTypes.SubtitleFileChanged, Properties.Resources.LoadFromCommandLine);
                    }
                }
            }
        }
        
        void SystemKeys_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                isAltHolded = false;
            }
        }

        /// <summary>
        /// Sleeps in 200 ms steps until the save started on closing has finished, so the window
        /// does not finish closing before settings are written.
        /// </summary>
        private void MainWindowOnClosed(object sender, EventArgs e)
        {
            while (isTaskRunning)
            {
                System.Threading.Thread.Sleep(200);
            }
        }

        private void MainWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The save request runs on a pool task. Its continuation clears isTaskRunning whether
            // the save succeeds or fails.
            TaskEx.Run(
                () =>
                {
                    EventHub.Enqueue(EventConstants.ConfigurationSaveRequested, new object())
                        .ContinueWith(_ => isTaskRunning = false);
                });
        }
    }
}
