/*
 * Hosts the media player view: it builds the view model from the danmaku canvas and the player
 * host and binds to it. Keyboard, mouse, wheel and touch input are turned into view model
 * commands. The control also manages a stack of expanded applet pages, moves its visual tree into
 * a fullscreen or transparent window and back, and shows short on-screen text messages raised
 * through EventHub. The static StartNew delegate and ExitFullScreen event let outside code restart
 * playback on the most recently constructed instance and react when fullscreen ends.
 */
namespace Torlatro.Acplay.Client.Player
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Zensatec.ClientModel;

    using FirstFloor.ModernUI;
    using FirstFloor.ModernUI.Presentation;
    using FirstFloor.ModernUI.Windows;
    using FirstFloor.ModernUI.Windows.Controls;

    using Torlatro.Acplay.Client.Pages.Applets;

    using Torlatro.DmEngine;
    using Torlatro.EventService;
    using Torlatro.Injection;
    using Torlatro.Injection.ModernUI;
    using Torlatro.Log;

    using TouchEventArgs = System.Windows.Input.TouchEventArgs;

    /// <summary>
    /// Interaction logic for VideoPlayer.xaml
    /// </summary>
    public partial class VideoPlayer : InjectedUserControl
    {
        /// <summary>
        /// Applet pages opened through UiExpand, with the one on screen at the top; the back button
        /// pops it and UiClosed clears it.
        /// </summary>
        private readonly Stack<PageTabItem> _navigationStack = new Stack<PageTabItem>();
        /// <summary>
        /// Set by every non-design-mode constructor, so it always targets the most recently created
        /// player; it stays null until one has been built.
        /// </summary>
        public static Action StartNew { get; set; }

        /// <summary>
        /// When nothing subscribes, Btn_RestoreWin does nothing at all, so buttons and content stay
        /// in their fullscreen state.
        /// </summary>
        public static event EventHandler ExitFullScreen;
        /// <summary>
        /// Created only outside design mode; every handler below reads it.
        /// </summary>
        private readonly IVideoPlayerViewModel _viewModel;
        #region Dependency Injection

        [Inject]
        public IFrameHelperManager FrameHelperManager { get; set; }

        [Inject]
        public IContext CurrentContext { get; set; }

        #endregion

        /// <summary>
        /// Wires host key handling and the view model, then starts with the control bar hidden. The
        /// EventHub handlers are registered in every case, including design mode.
        /// </summary>
        public VideoPlayer()
        {
            Logger.Info("加载视频窗口");
            this.InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                FrameHelperManager.HostKeyDown += this.HostKeyDown;
                this._viewModel = new VideoPlayerViewModel(this.DmCanvas, this.PlayerHost);

                this.DataContext = this._viewModel;
                // Queued at Background priority so initialisation runs after the current layout
                // and loading work, not inside the constructor.
                this.Dispatcher.BeginInvoke(new Action(() => this._viewModel.InitCommand.Execute(null)), DispatcherPriority.Background);
                // Unlike the queued call above, this uses Invoke, so a caller on another thread
                // waits until InitCommand has run on this control's dispatcher.
                StartNew = () => this.Dispatcher.Invoke(new Action(() => this._viewModel.InitCommand.Execute(null)));
            }
            // Called with null arguments to reuse the hide logic: controller and input area
            // collapsed, thin progress bar visible.
            this.BottomGrid_OnMouseLeave(null, null);

            EventHub.RegisterEventHandler<string>(EventNames.ShowOnScreenText, this.ShowOnScreenText);
            this.RegisterEventHandlers();
        }

        /// <summary>
        /// The navigation to the Playing page is only queued on the frame's dispatcher, while
        /// StartNew runs right away. When called on that dispatcher's thread, initialisation
        /// therefore starts before the frame's source changes.
        /// </summary>
        public static void NavigateToAndStartPlaying(ModernFrame frame)
        {
            if (frame != null)
            {
                frame.Dispatcher.BeginInvoke(new Action(() => frame.Source = new Uri("/Pages/Playing.xaml", UriKind.Relative)));
            }
            if (StartNew != null)
            {
                StartNew();
            }
        }

        private void RegisterEventHandlers()
        {
            EventHub.RegisterEventHandler<PageTabItem>(EventNames.UiExpand, this.OnAppletExpand);
            EventHub.RegisterEventHandler<object>(EventNames.UiClosed, this.OnAppletClosed);
        }

        /// <summary>
        /// Each expand pushes a new level, shows the item's title and view, and flags the applet
        /// panel as open.
        /// </summary>
        private Task OnAppletExpand(PageTabItem item)
        {
            this._navigationStack.Push(item);
            this.AppletTitleTextBlock.Text = item.Title;
            // Clearing first makes the assignment below a real change even if GetView returns the
            // instance already shown.
            this.AppletGrid.Content = null;
            this.AppletGrid.Content = item.GetView();
            this._viewModel.IsAppletExpanding = true;
            return TaskEx.FromResult(0);
        }

        /// <summary>
        /// Closing drops every level at once, unlike the back button, which removes one. The
        /// optional parameter lets it serve as an EventHub handler and be awaited directly.
        /// </summary>
        private Task OnAppletClosed(object parameter = null)
        {
            this._viewModel.IsAppletExpanding = false;
            this.AppletGrid.Content = null;
            this._navigationStack.Clear();
            return TaskEx.FromResult(0);
        }

        /// <summary>
        /// Assumes at least one entry, since Stack.Pop throws on an empty stack. With one entry the
        /// panel closes; with more, the new top is shown again.
        /// </summary>
        private void AppletBackButton_Click(object sender, RoutedEventArgs e)
        {
            this._navigationStack.Pop();
            // The stack is not cleared on this path, but it is already empty after the pop.
            if (this._navigationStack.Count <= 0)
            {
                this._viewModel.IsAppletExpanding = false;
                return;
            }
            var previous = this._navigationStack.Peek();
            this.AppletTitleTextBlock.Text = previous.Title;
            this.AppletGrid.Content = null;
            this.AppletGrid.Content = previous.GetView();
        }

        /// <summary>
        /// Normally the whole RootGrid moves into a fullscreen window. When the context was loaded
        /// from the Uri "InArgument", only the danmaku canvas is lifted into a transparent window.
        /// </summary>
        private async void Fullscreen_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("尝试进入全屏");
            if (!(this.CurrentContext.GetLoadType() == LoadType.Uri &&
                this.CurrentContext.CurrentUri.ToString().Equals("InArgument", StringComparison.OrdinalIgnoreCase)))
            {
                await this.OnAppletClosed();
                // Detaching RootGrid from this control is needed before the fullscreen window can
                // host it, because a WPF element can have only one parent.
                this.Content = null;
                this.btnRestore.Visibility = System.Windows.Visibility.Visible;
                this.btnFullScreen.Visibility = System.Windows.Visibility.Hidden;
                var fullscreenWindow = new FullscreenWindow(this.RootGrid, this.HostKeyDown, this._viewModel);
                this._viewModel.IsInFullScreen = true;
                // The steps after this run once the call returns. They close applets again, clear
                // the fullscreen flag and put RootGrid back through Btn_RestoreWin.
                fullscreenWindow.ShowDialogEx();
                await this.OnAppletClosed();
                this._viewModel.IsInFullScreen = false;
                this.Btn_RestoreWin(this, e);
            }
            else
            {
                // The canvas must leave PlayerGrid before TransparentWindow can parent it. The
                // Closed handler below adds it back and shows the bottom bar again.
                this.PlayerGrid.Children.Remove(this.DmCanvas);
                this.BottomGrid.Visibility = Visibility.Collapsed;
                var transparentWindow = new TransparentWindow(this.DmCanvas);
                transparentWindow.Show();
                transparentWindow.Closed += (o, args) =>
                {
                    this.PlayerGrid.Children.Add(this.DmCanvas);
                    this.BottomGrid.Visibility = Visibility.Visible;
                };
            }
        }

        /// <summary>
        /// Raises ExitFullScreen, then swaps the buttons and reattaches RootGrid as Content. The
        /// early return skips all of this when there are no subscribers.
        /// </summary>
        private void Btn_RestoreWin(object sender, RoutedEventArgs e)
        {
            if (ExitFullScreen == null)
            {
                return;
            }
            Logger.Info("尝试退出全屏");
            ExitFullScreen(this, EventArgs.Empty);
            this.btnFullScreen.Visibility = Visibility.Visible;
            this.btnRestore.Visibility = Visibility.Hidden;
            this.Content = this.RootGrid;
        }

        private void Btn_RestoreFs(object sender, MouseButtonEventArgs e)
        {
            // Moving focus to the settings button takes it away from txtInput, so HostKeyDown
            // stops ignoring keys afterwards.
            this.btnSettings.Focus();
            Logger.Info("尝试对进度条快进");
            if (this._viewModel.CurrentState != Zensatec.Player.MediaStatus.Ready &&
                this._viewModel.CurrentState != Zensatec.Player.MediaStatus.Playing)
            {
                return;
            }
            // The click position becomes a fraction of the bar width, e.g. x = 300 on a 600 wide
            // grid seeks to 0.5. Clicks while not Ready or Playing are ignored.
            var x = e.GetPosition(this.pgbGrid).X;
            var progress = x / this.pgbGrid.ActualWidth;
            this._viewModel.SeekCommand.Execute(progress);
        }

        /// <summary>
        /// Uses the same fraction as a click, but only sends it as a preview to
        /// SeekProgressCommand, without seeking.
        /// </summary>
        private void Cpr_MouseMove(object sender, MouseEventArgs e)
        {
            var x = e.GetPosition(this.pgbGrid).X;
            var progress = x / this.pgbGrid.ActualWidth;
            this._viewModel.SeekProgressCommand.Execute(progress);
        }

        /// <summary>
        /// Leaving the bar ends seek mode, restores the real current time and resets the time text
        /// colour set on enter.
        /// </summary>
        private void PlayProcess_MouseLeave(object sender, MouseEventArgs e)
        {
            this._viewModel.IsSeekMode = false;
            this._viewModel.RestoreCurrentTimeCommand.Execute(null);
            this.CurrentTime.Foreground = this.Foreground;
        }

        /// <summary>
        /// While hovering, the time text takes the theme accent colour to show it reflects the
        /// pointer position.
        /// </summary>
        private void PlayProcess_MouseEnter(object sender, MouseEventArgs e)
        {
            this._viewModel.IsSeekMode = true;
            this.CurrentTime.Foreground = new SolidColorBrush(AppearanceManager.Current.AccentColor);
        }

        private void SizeChangedHandler(object sender, SizeChangedEventArgs e)
        {
            // The canvas size is enlarged by 3 percent, e.g. 1000 x 500 is sent as 1030 x 515.
            this._viewModel.ResizeCommand.Execute(new Size(this.DmCanvas.ActualWidth * 1.03, this.DmCanvas.ActualHeight * 1.03));
        }

        /// <summary>
        /// Only Enter with non-blank text sends a comment; this handler does not clear the box.
        /// </summary>
        private void DMInputTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtInput.Text))
            {
                return;
            }
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                this._viewModel.SendCommentCommand.Execute(this.txtInput.Text);
            }
        }

        /// <summary>
        /// Each key is tested in turn, with no else between the tests, and one press normally
        /// matches a single branch. Ctrl selects the larger step for arrows, brackets and
        /// comma/period.
        /// </summary>
        private void HostKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // While an applet page is open, keys are left for it, and e.Handled is not set.
            if (this._viewModel.IsAppletExpanding)
            {
                return;
            }
            Logger.Info("Key:" + e.Key);
            // Escape in the comment box only moves focus away; other keys there are left to the
            // text box.
            if (e.Key == System.Windows.Input.Key.Escape && this.txtInput.IsFocused)
            {
                this.btnSettings.Focus();
                return;
            }
            if (this.txtInput.IsFocused)
            {
                return;
            }
            // This does not return, so processing continues; Escape matches no later branch.
            if (e.Key == System.Windows.Input.Key.Escape && this._viewModel.IsInFullScreen)
            {
                this.Btn_RestoreWin(sender, null);
            }
            // Caps Lock flips the danmaku menu item and then applies it through the same handler
            // as a menu click.
            if (e.Key == System.Windows.Input.Key.Capital)
            {
                this.MenuCommentOn.IsChecked = !this.MenuCommentOn.IsChecked;
                this.MenuItemCommentOn_Checked(this.MenuCommentOn, e);
            }
            if (e.Key == System.Windows.Input.Key.Left)
            {
                if (IsControlPressed(e))
                {
                    this._viewModel.LargeRewindCommand.Execute(null);
                }
                else
                {
                    this._viewModel.RewindCommand.Execute(null);
                }
            }

            if (e.Key == System.Windows.Input.Key.Right)
            {
                if (IsControlPressed(e))
                {
                    this._viewModel.LargeForwardCommand.Execute(null);
                }
                else
                {
                    this._viewModel.ForwardCommand.Execute(null);
                }
            }
            if (e.Key == System.Windows.Input.Key.Up)
            {
                this.Volume_Up();
            }
            if (e.Key == System.Windows.Input.Key.Down)
            {
                this.Volume_Down();
            }
            // Brackets shift comments by 1, or by 5 with Ctrl: "[" gives a positive count and "]"
            // a negative one.
            if (e.Key == System.Windows.Input.Key.OemOpenBrackets)
            {
                if (IsControlPressed(e))
                {
                    this._viewModel.ShiftCommentsCommand.Execute(5);
                }
                else
                {
                    this._viewModel.ShiftCommentsCommand.Execute(1);
                }
            }
            if (e.Key == System.Windows.Input.Key.OemCloseBrackets)
            {
                if (IsControlPressed(e))
                {
                    this._viewModel.ShiftCommentsCommand.Execute(-5);
                }
                else
                {
                    this._viewModel.ShiftCommentsCommand.Execute(-1);
                }
            }
            // Comma and period shift subtitles by 0.5, or by 2 with Ctrl, backward and forward;
            // "/" sends 0.
            if (e.Key == System.Windows.Input.Key.OemComma)
            {
                if (IsControlPressed(e))
                {
                    this._viewModel.ShiftSubtitleCommand.Execute(-2);
                }
                else
                {
                    this._viewModel.ShiftSubtitleCommand.Execute(-0.5);
                }
            }
            if (e.Key == System.Windows.Input.Key.OemPeriod)
            {
                if (IsControlPressed(e))
                {
                    this._viewModel.ShiftSubtitleCommand.Execute(2);
                }
                else
                {
                    this._viewModel.ShiftSubtitleCommand.Execute(0.5);
                }
            }
            if (e.Key == System.Windows.Input.Key.OemQuestion)
            {
                this._viewModel.ShiftSubtitleCommand.Execute(0);
            }
            // F1 and F2 change the playback rate by 0.1 down or up.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                this._viewModel.SetPlaybackRateCommand.Execute(-0.1);
            }
            if (e.Key == System.Windows.Input.Key.F2)
            {
                this._viewModel.SetPlaybackRateCommand.Execute(0.1);
            }
            if (e.Key == System.Windows.Input.Key.J)
            {
                this._viewModel.ShareScreenCommand.Execute(null);
            }
            if (e.Key == System.Windows.Input.Key.K)
            {
                this._viewModel.SwitchAudioTrackCommand.Execute(null);
            }
            if (e.Key == System.Windows.Input.Key.L)
            {
                this._viewModel.ShowSwitchSubtitleWindowCommand.Execute(null);
            }
            if (e.Key == System.Windows.Input.Key.PageUp || e.Key == System.Windows.Input.Key.MediaPreviousTrack)
            {
                this._viewModel.PlayPreviousItemCommand.Execute(null);
            }
            if (e.Key == System.Windows.Input.Key.PageDown || e.Key == System.Windows.Input.Key.MediaNextTrack)
            {
                this._viewModel.PlayNextItemCommand.Execute(null);
            }
            // Enter toggles fullscreen, passing null event args to the click handlers.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (this._viewModel.IsInFullScreen)
                {
                    this.Btn_RestoreWin(sender, null);
                }
                else
                {
                    this.Fullscreen_Click(sender, null);
                }
            }
            // Opening and Buffering count as playing here, so Space pauses them; any other state,
            // including UserClosing, sends Play.
            if (e.Key == System.Windows.Input.Key.Space || e.Key == System.Windows.Input.Key.MediaPlayPause)
            {
                if (this._viewModel.CurrentState == Zensatec.Player.MediaStatus.Playing ||
                    this._viewModel.CurrentState == Zensatec.Player.MediaStatus.Opening ||
                    this._viewModel.CurrentState == Zensatec.Player.MediaStatus.Buffering)
                {
                    this._viewModel.PauseCommand.Execute(null);
                }
                else
                {
                    this._viewModel.PlayCommand.Execute(null);
                }
            }
            // Reached by every key that passed the early returns, whether or not a branch matched.
            e.Handled = true;
        }
        /// <summary>
        /// Uses a bitwise test, so Ctrl still counts when Shift or Alt are held as well.
        /// </summary>
        private static bool IsControlPressed(System.Windows.Input.KeyEventArgs e)
        {
            return (e.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
        }

        /// <summary>
        /// Any non-positive delta, including zero, lowers the volume.
        /// </summary>
        private void Wheel_VolumeChange(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                this.Volume_Up();
            }
            else
            {
                this.Volume_Down();
            }
        }

        /// <summary>
        /// Lowers the volume by 5 down to a floor of 0, e.g. 3 becomes 0, then shows the view
        /// model's volume text on screen.
        /// </summary>
        private async void Volume_Down()
        {
            if (this._viewModel.Volume - 5 >= 0)
            {
                this._viewModel.Volume -= 5;
            }
            else
            {
                this._viewModel.Volume = 0;
            }
            await EventHub.Enqueue(EventNames.ShowOnScreenText, this._viewModel.VolumeText);

        }

        /// <summary>
        /// Raises the volume by 5 up to a cap of 100, e.g. 97 becomes 100, then shows the volume
        /// text.
        /// </summary>
        private async void Volume_Up()
        {
            if (this._viewModel.Volume + 5 <= 100)
            {
                this._viewModel.Volume += 5;
            }
            else
            {
                this._viewModel.Volume = 100;
            }
            await EventHub.Enqueue(EventNames.ShowOnScreenText, this._viewModel.VolumeText);
        }

        private void s_TextChange(object sender, TextChangedEventArgs e)
        {
            //watermark visibility, if there's text hide the watermark
            this.textWatermark.Visibility = string.IsNullOrWhiteSpace(this.txtInput.Text) ? Visibility.Visible : Visibility.Hidden;
        }

        private async void Grid_HomePage(object sender, RoutedEventArgs e)
        {
            await this.HomeApplet();
        }

        /// <summary>
        /// Acts as a toggle: with applet pages open it closes them all; otherwise it raises a new
        /// PageTabItem wrapping a HomeApplet bound to this view model.
        /// </summary>
        private async Task HomeApplet(object parameter = null)
        {
            if (this._navigationStack.Count > 0)
            {
                await this.OnAppletClosed(parameter);
            }
            else
            {
                await EventBaseExtension.Invoke(new PageTabItem("顶端", new HomeApplet(this._viewModel)));
            }
        }

        /// <summary>
        /// The sender must be a MenuItem, since the cast throws otherwise. Its CommandParameter is
        /// passed on unchanged as the aspect ratio.
        /// </summary>
        private void Btn_Ar(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            this._viewModel.ChangeAspectRatioCommand.Execute(menuItem.CommandParameter);
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.ShareScreenCommand.Execute(null);
        }

        /// <summary>
        /// Opens the filter menu on a plain click instead of only on right click.
        /// </summary>
        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.btnCommentFilter.ContextMenu != null)
            {
                this.btnCommentFilter.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Also called from HostKeyDown with the Caps Lock event args, which is why it reads the
        /// sender's checked state, not the args.
        /// </summary>
        private void MenuItemCommentOn_Checked(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            this._viewModel.IsCommentOn = menuItem.IsChecked;
            if (!this._viewModel.IsCommentOn)
            {
                // This call is not awaited, so the handler returns before the message is queued.
                EventHub.Enqueue(EventNames.ShowOnScreenText, "已关闭弹幕");
            }
        }

        private void FilterMenu_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var commandParamString = menuItem.CommandParameter.ToString();
            // The CommandParameter text must name a TextMode member, or Enum.Parse throws. Members
            // with no case below are parsed but ignored.
            var result = (TextMode)Enum.Parse(typeof(TextMode), commandParamString);
            switch (result)
            {
                case TextMode.Normal:
                    this._viewModel.IsFilterCommentNormal = menuItem.IsChecked;
                    break;
                case TextMode.Bottom:
                    this._viewModel.IsFilterCommentBottom = menuItem.IsChecked;
                    break;
                case TextMode.Top:
                    this._viewModel.IsFilterCommentTop = menuItem.IsChecked;
                    break;
            }
        }

        private void Btn_PlayPause(object sender, MouseButtonEventArgs e)
        {
            this.PlayPauseCommon(e.ChangedButton, e.ClickCount);
        }

        /// <summary>
        /// Shared by mouse clicks and touch double taps. Focus moves to the settings button first,
        /// so hotkeys work after clicking.
        /// </summary>
        private void PlayPauseCommon(MouseButton button, int clickCount)
        {
            this.btnSettings.Focus();
            if (button == MouseButton.Left)
            {
                switch (this._viewModel.CurrentState)
                {
                    case Zensatec.Player.MediaStatus.Opening:
                    case Zensatec.Player.MediaStatus.Buffering:
                    case Zensatec.Player.MediaStatus.Playing:
                        this._viewModel.PauseCommand.Execute(null);
                        break;
                    // A player being closed by the user is neither paused nor restarted.
                    case Zensatec.Player.MediaStatus.UserClosing:
                        break;
                    default:
                        this._viewModel.PlayCommand.Execute(null);
                        break;
                }
                // The second press of a double click also toggles play state, e.g. the first press
                // pauses, the second plays again and then toggles fullscreen.
                if (clickCount == 2)
                {
                    if (this._viewModel.IsInFullScreen)
                    {
                        this.Btn_RestoreWin(null, null);
                    }
                    else
                    {
                        this.Fullscreen_Click(null, null);
                    }
                }
            }
            else if (button == MouseButton.Right)
            {
                // A right click only toggles fullscreen and leaves the play state alone.
                if (this._viewModel.IsInFullScreen)
                {
                    this.Btn_RestoreWin(null, null);
                }
                else
                {
                    this.Fullscreen_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Runs as the ShowOnScreenText EventHub handler.
        /// </summary>
        private async Task ShowOnScreenText(string message)
        {
            // Setting IsEnabled false and then true gives two property changes on every call, even
            // when the grid was already enabled.
            this.OnScreenTextGrid.IsEnabled = false;
            this.OnScreenTextBlock.Text = message;
            this.OnScreenTextGrid.IsEnabled = true;
            await TaskEx.FromResult(0);
        }

        /// <summary>
        /// Touch state shared between the down, move and up handlers. tick and moveTick hold
        /// Environment.TickCount values; Progress is the seek target built while sliding.
        /// </summary>
        private int tick = 0;
        private int moveTick = 0;
        private TouchGesture TouchType = TouchGesture.Undefined;
        private Point Start;
        private double Progress = 0.0;
        /// <summary>
        /// Only records the start point; the gesture is classified later in TouchMove.
        /// </summary>
        private void PlayerHost_TouchDown(object sender, TouchEventArgs e)
        {
            this.Start = e.GetTouchPoint(this.PlayerGrid).Position;
        }

        /// <summary>
        /// A release within 500 ms of the previous one becomes a double tap, whatever gesture the
        /// move handler chose. Every release updates tick, slides included.
        /// </summary>
        private void PlayerHost_TouchUp(object sender, TouchEventArgs e)
        {
            if (Environment.TickCount - this.tick < 500)
            {
                this.TouchType = TouchGesture.DoubleTap;
            }

            this.tick = Environment.TickCount;
            switch (this.TouchType)
            {
                // Slides seek to the clamped Progress built during the move and reset Start.
                case TouchGesture.SlideLeft:
                case TouchGesture.SlideRight:
                    this.Start = new Point();
                    this._viewModel.SeekCommand.Execute(this.Progress);
                    break;
                // A plain tap toggles the control bar between its hover and hidden layouts.
                case TouchGesture.Undefined:
                    if (this.Controller.Visibility == Visibility.Visible)
                    {
                        this.BottomGrid_OnMouseLeave(sender, null);
                    }
                    else
                    {
                        this.BottomGrid_OnMouseEnter(sender, null);
                    }
                    break;
                // The double tap passes click count 1, so it only toggles play or pause and never
                // changes fullscreen.
                case TouchGesture.DoubleTap:
                    this.PlayPauseCommon(MouseButton.Left, 1);
                    break;
            }
            // A gesture acts on its own release only, so the next plain tap is not read as the last one.
            this.TouchType = TouchGesture.Undefined;

        }

        /// <summary>
        /// Gestures are classified against Start on each move, but at most once every 100 ms. Moves
        /// of 15 pixels or less on both axes reset to Undefined.
        /// </summary>
        private void PlayerHost_TouchMove(object sender, TouchEventArgs e)
        {
            if (Environment.TickCount - this.moveTick < 100)
            {
                return;
            }

            this.moveTick = Environment.TickCount;
            var end = e.GetTouchPoint(this.PlayerGrid).Position;

            var deltaY = end.Y - this.Start.Y;
            var deltaX = end.X - this.Start.X;

            // This first branch only matches a rightward move, because deltaX must be at least
            // abs(deltaY); leftward moves reach the next branch.
            if (Math.Abs(deltaX) > 15 && deltaX >= Math.Abs(deltaY))
            {
                // The full player width maps to 0.3 of the media, e.g. progress 0.4 with a 200
                // pixel drag on a 1000 wide host gives 0.46. The result is clamped to 0..1.
                this.Progress = this._viewModel.Progress + (deltaX / this.PlayerHost.ActualWidth) * 0.3;
                if (this.Progress > 1)
                {
                    this.Progress = 1;
                }
                else if (this.Progress < 0)
                {
                    this.Progress = 0;
                }
                // The negated progress is passed to SeekProgressCommand; TouchUp seeks with the
                // positive value.
                this._viewModel.SeekProgressCommand.Execute(-this.Progress);
                this.TouchType = TouchGesture.SlideRight;
            }
            else if (Math.Abs(deltaX) > 15 && deltaX < 0 && Math.Abs(deltaX) >= Math.Abs(deltaY))
            {
                this.Progress = this._viewModel.Progress + (deltaX / this.PlayerHost.ActualWidth) * 0.3;
                if (this.Progress > 1)
                {
                    this.Progress = 1;
                }
                else if (this.Progress < 0)
                {
                    this.Progress = 0;
                }
                this._viewModel.SeekProgressCommand.Execute(-this.Progress);
                this.TouchType = TouchGesture.SlideLeft;
            }
            else if (Math.Abs(deltaY) > 15 && deltaY < 0 && Math.Abs(deltaY) > Math.Abs(deltaX))
            {
                // Vertical slides are recorded, but TouchUp has no case for them, so releasing one
                // does nothing.
                this.TouchType = TouchGesture.SlideUp;
            }
            else if (Math.Abs(deltaY) > 15 && deltaY > Math.Abs(deltaX))
            {
                this.TouchType = TouchGesture.SlideDown;
            }
            else
            {
                // Resetting here means a short wobble after a slide cancels it, and the release is
                // treated as a tap.
                this.Progress = 0;
                this.TouchType = TouchGesture.Undefined;
            }
        }

        /// <summary>
        /// Touch gestures recognised by TouchMove and TouchUp; the last gesture set decides what
        /// the release does.
        /// </summary>
        public enum TouchGesture
        {
            Undefined,

            SlideLeft,

            SlideRight,

            SlideUp,

            SlideDown,

            DoubleTap
        }

        /// <summary>
        /// Hover layout: full controller and comment input visible, thin progress bar hidden.
        /// TouchUp also calls this as a toggle.
        /// </summary>
        private void BottomGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            this.Controller.Visibility = Visibility.Visible;
            this.BottomProgressBar.Visibility = Visibility.Collapsed;
            this.InputAreaGrid.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Resting layout, also applied at construction: only the thin progress bar stays visible.
        /// </summary>
        private void BottomGrid_OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.Controller.Visibility = Visibility.Collapsed;
            this.BottomProgressBar.Visibility = Visibility.Visible;
            this.InputAreaGrid.Visibility = Visibility.Collapsed;
        }

        private void TopGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            this.InputAreaGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Besides hiding the input, focus moves off the comment box, so HostKeyDown handles keys
        /// again.
        /// </summary>
        private void TopGrid_OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.InputAreaGrid.Visibility = Visibility.Collapsed;
            this.btnSettings.Focus();
        }
    }

}
