using AcplayApi.ClientLibrary;
using FirstFloor.ModernUI;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows;
using Torlatro.Acplay.ClientLibrary;
using Torlatro.Acplay.Client.AppWindow;
using Torlatro.Configuration;
using Zensatec.ClientModel;
using Torlatro.EventService;
using Torlatro.Injection;
using Torlatro.Injection.ModernUI;
using Torlatro.Log;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zensatec.Configuration;

namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// The window view model.
    /// </summary>
    public class MainWindowViewModel : InjectedNotifyPropertyChanged
    {
        private LinkCollection titleLinks;
        /// <summary>
        /// Gets or sets the status bar links.
        /// </summary>
        /// <value>
        /// The status bar links.
        /// </value>
        public LinkCollection TitleLinks
        {
            get { return this.titleLinks; }
            set { this.titleLinks = value; this.OnPropertyChanged(nameof(this.TitleLinks)); }
        }

        private BitmapImage logoIcon;
        /// <summary>
        /// 登录按钮显示图片
        /// </summary>
        public BitmapImage LogoIcon
        {
            get { return this.logoIcon; }
            set { this.logoIcon = value; this.OnPropertyChanged(nameof(this.LogoIcon)); }
        }

        private bool isTopMost = false;
        /// <summary>
        /// Gets or sets a value indicating whether this window is top most.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this window is top most; otherwise, <c>false</c>.
        /// </value>
        public bool IsTopMost
        {
            get { return this.isTopMost; }
            set { this.isTopMost = value; this.OnPropertyChanged(nameof(this.IsTopMost)); }
        }

        private bool isMainMenuVisible = true;
        /// <summary>
        /// 是否显示菜单
        /// </summary>
        public bool IsMainMenuVisible
        {
            get { return this.isMainMenuVisible; }
            set { this.isMainMenuVisible = value; this.OnPropertyChanged(nameof(this.IsMainMenuVisible)); }
        }

        [Inject]
        /// <summary>
        /// Gets or sets the frame helper manager.
        /// </summary>
        /// <value>
        /// The frame helper manager.
        /// </value>
        public IFrameHelperManager FrameHelperManager { get; set; }
        [Inject]
        /// <summary>
        /// Gets or sets the user manager.
        /// </summary>
        /// <value>
        /// The user manager.
        /// </value>
        public IUserManager UserManager { get; set; }

        /// <summary>
        /// 构造器
        /// </summary>
        public MainWindowViewModel()
        {
            /*构造应用标题的状态栏that*/
            this.logoIcon = new BitmapImage(new Uri("pack://application:,,,/Torlatro.Zensatec.Provider.Acplay.Client;component/Images/logo_white.png", UriKind.RelativeOrAbsolute));
            // The changelog link has no Source, so clicking it runs the command and opens the
            // browser instead of navigating the frame.
            this.TitleLinks = new LinkCollection
            {
                new Link {DisplayName = "官网", Source = new Uri("/Pages/AppPage/WelcomePage.xaml", UriKind.Relative)},
                new Link {DisplayName = "留言板", Source = new Uri("Pages/AppPage/MessageBoard.xaml", UriKind.Relative)},
                new Link
                {
                    DisplayName = "版本日志",
                    Command = new RelayCommand(sender =>
                    {
                        // Process.Start throws when no handler is registered for http links, so a
                        // failure is logged and the click does nothing.
                        try
                        {
                            Process.Start("http://www.videoplayer.example/player_log/?version="
                                          + Assembly.GetExecutingAssembly().GetName().Version
                                          + "&type=globalplayer");
                        }
                        catch (Exception e)
                        {
                            Logger.Warning(e, "Failed to open changelog", TagName.Provider, 99);
                        }
                    })
                }
            };

            /*构造登录按钮的面板 LoginCommand that*/
            this.LoginCommand = new RelayCommand(
                sender =>
                {
                    // Navigation targets the home frame from the injected manager, so
                    // FrameHelperManager must be set before the command runs.
                    NavigationCommands.GoToPage.Execute(UriPath.UserLoginPage, FrameHelperManager.HomeFrame);
                });

            /*置顶按钮 that*/
            this.SwitchTopMostCommand = new RelayCommand(
                sender =>
                {
                    this.IsTopMost = !this.IsTopMost;
                });

            /*登录信息更新LoginStatusChanged that*/
            this.UserManager.Status.LoginStatusChanged += this.UserManager_LoginStatusChanged;

            /*隐藏菜单命令 that*/
            this.SwitchMainMenuVisibleCommand = new RelayCommand(
                sender =>
                {
                    this.IsMainMenuVisible = !this.IsMainMenuVisible;
                });

            /*截图保存命令 that*/
            this.ShareScreenCommand = new RelayCommand(
                sender =>
                {
                    // Passing false asks for a capture sized to the main window instead of the
                    // whole screen; the same event header is handled below.
                    EventHub.Enqueue<bool>(EventHeaders.RequestScreenCapture,false,null);
                });
            // This handler receives every RequestScreenCapture event, including ones not raised by
            // this command, and the flag decides the capture area.
            EventHub.RegisterEventHandler<bool>(EventHeaders.RequestScreenCapture, this.EventHub_ResponseScreenCapture);
        }

        /// <summary>
        /// 登录信息更新执行
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LoginStatusChangedEventArgs"/> instance containing the event data.</param>
        private async void UserManager_LoginStatusChanged(object sender, LoginStatusChangedEventArgs e)
        {
            // The in-progress Logging state leaves the icon as it is; every state other than
            // Logging or LoggedIn falls through to the default logo.
            if (e.NewLoginStatus == LoginStatus.Logging)
            {
                return;
            }
            if (e.NewLoginStatus == LoginStatus.LoggedIn)
            {
                try
                {
                    // This await resumes off the UI thread, so the BitmapImage is built inside the
                    // dispatcher call because WPF objects belong to the thread that creates them.
                    var uri = await this.UserManager.GetProfileImageFile();
#pragma warning disable 4014
                    DispatchHelper.Invoke(delegate
                    {
                        // BeginInit and EndInit are needed because UriSource can only be set while
                        // the image is being initialised.
                        this.LogoIcon = new BitmapImage();
                        this.LogoIcon.BeginInit();
                        this.LogoIcon.UriSource = new Uri(uri, UriKind.Absolute);
                        this.LogoIcon.EndInit();
                    }, DispatcherPriority.Normal);
#pragma warning restore 4014
                    // Returning here skips the reset below; if the profile image fails, the catch
                    // falls through and the default logo comes back.
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "GetProfileImageFile Error", TagName.Provider, 80);
                }
            }
#pragma warning disable 4014
            DispatchHelper.Invoke(
                () => this.LogoIcon = new BitmapImage(new Uri(
                    "pack://application:,,,/Torlatro.Zensatec.Provider.Acplay.Client;component/Images/logo_white.png", UriKind.RelativeOrAbsolute)),
                DispatcherPriority.Normal
            );
#pragma warning restore 4014
        }

        /// <summary>
        /// 截图保存执行
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private Task EventHub_ResponseScreenCapture(bool fullScreen)
        {
            string path;
            // A relative folder is resolved against the application base directory, not the
            // working directory, so the result does not depend on how the player was started.
            if (Path.IsPathRooted(GlobalConfig.SaveScreen.Config.DirectoryPath))
            {
                path = GlobalConfig.SaveScreen.Config.DirectoryPath;
            }
            else
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GlobalConfig.SaveScreen.Config.DirectoryPath);
            }
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }
            // The name is the date and the 24-hour time. Example: 20240105-151500.png.
            path = Path.Combine(path, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "."
                                + GlobalConfig.SaveScreen.Config.Format);
            // The capture is done synchronously before the share dialog opens. A failed capture is
            // only logged, and no dialog opens without its file.
            this.BitBlt(path, fullScreen);
            if (!File.Exists(path))
                return TaskEx.FromResult(0);
            var model = new ShareWindowViewModel { ImageFilePath = path };
            var shareControl = new ShareWindow(model);
            shareControl.ShowDialogEx();
            return TaskEx.FromResult(0);
        }

        /// <summary>
        /// 摘抄截图方法
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fullScreen"></param>
        private void BitBlt(string filename, bool fullScreen)
        {
            var width = 0;
            var height = 0;

            if (fullScreen)
            {
                // Primary screens use the full bounds, other screens only their working area,
                // which leaves out the taskbar.
                var screen = Screen.FromHandle(new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);
                if (screen.Primary)
                {
                    width = screen.Bounds.Width;
                    height = screen.Bounds.Height;
                }
                else
                {
                    width = screen.WorkingArea.Width;
                    height = screen.WorkingArea.Height;
                }
            }
            else
            {
                using (var screenGraphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    // WPF sizes are in 96-DPI units, so they are scaled to pixels; at 144 DPI an
                    // 800-unit width becomes 1200 pixels. The height is scaled with DpiX as well.
                    width = Convert.ToInt32(System.Windows.Application.Current.MainWindow.Width * screenGraphics.DpiX / 96);
                    height = Convert.ToInt32(System.Windows.Application.Current.MainWindow.Height * screenGraphics.DpiX / 96);
                }
            }

            try
            {
                var img = new Bitmap(width, height);
                var imageGraphics = Graphics.FromImage(img);
                // Get a handle to the device context.
                IntPtr imageDc = imageGraphics.GetHdc();
                // A full-screen capture reads the desktop; otherwise the source is whatever window
                // is in the foreground, read from its top-left corner, which may not be this window.
                IntPtr sourceWindow = fullScreen ? NativeMethods.GetDesktopWindow() : NativeMethods.GetForegroundWindow();
                IntPtr sourceDc = NativeMethods.GetWindowDC(sourceWindow);
                // This raster-operation value is passed through to BitBlt unchanged.
                NativeMethods.BitBlt(imageDc, 0, 0, width, height, sourceDc, 0, 0, 13369376);
                // Release the device contexts.
                NativeMethods.ReleaseDC(sourceWindow, sourceDc);
                imageGraphics.ReleaseHdc(imageDc);
                imageGraphics.Dispose();
                // Save the screenshot to the specified path that the user has chosen.
                switch (GlobalConfig.SaveScreen.Config.Format.ToUpper())
                {
                    case "PNG":
                        img.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                    case "BMP":
                        img.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
                        break;
                    default:
                        // Any format other than PNG or BMP is saved as JPEG, yet the file name
                        // still ends with the configured format.
                        img.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                        break;
                }
                if (GlobalConfig.SaveScreen.Config.SaveToClipboard)
                {
                    // The clipboard gets a converted copy, made only after the file has been
                    // written.
                    IntPtr hBitmap = img.GetHbitmap();
                    System.Windows.Clipboard.SetImage(Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
                           Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()));
                    NativeMethods.DeleteObject(hBitmap);
                }
                img.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to PrintScreen", TagName.Provider, 222);
            }
        }

        #region 跳转首页登录的命令

        /// <summary>
        /// Gets the login command.
        /// </summary>
        /// <value>
        /// The login command.
        /// </value>
        public ICommand LoginCommand { get; set; }

        #endregion

        #region 标题栏右侧置顶隐藏截图反馈按钮命令

        /// <summary>
        /// Gets the switch top most command.
        /// </summary>
        /// <value>
        /// The switch top most command.
        /// </value>
        public ICommand SwitchTopMostCommand { get; set; }

        /// <summary>
        /// Gets the switch main menu visible command.
        /// </summary>
        /// <value>
        /// The switch main menu visible command.
        /// </value>
        public ICommand SwitchMainMenuVisibleCommand { get; set; }

        /// <summary>
        /// Gets the share screen command.
        /// </summary>
        /// <value>
        /// The share screen command.
        /// </value>
        public ICommand ShareScreenCommand { get; set; }
        #endregion

        private class NativeMethods
        {
            [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
            public static extern IntPtr GetDesktopWindow();

            [DllImport("user32.dll", EntryPoint = "GetWindowDC")]
            public static extern IntPtr GetWindowDC(IntPtr hWnd);

            [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
            public static extern ulong BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop);

            [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

            [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
            public static extern bool DeleteObject(IntPtr hObject);
        }
    }
}
