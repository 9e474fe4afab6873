/*
 * Hosts a caller-supplied grid of player controls in a window that maximizes on the main window's
 * screen, and hides the mouse cursor once it stays still. A thread-pool timer ticks each second
 * and hands a check to the UI thread, which compares the pointer position with the last sample.
 * Mouse movement brings the cursor back at once. When the video player raises ExitFullScreen, the
 * window stops the timer, restores the cursor, releases the hosted grid and closes.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

#endregion

namespace Torlatro.Acplay.Client.Player {
    /// <summary>
    ///     Interaction logic for FullscreenWindow.xaml
    /// </summary>
    public partial class FullscreenWindow : IDisposable {
        /// <summary>
        /// Ticks every 1000 ms, starting immediately, and is disposed either on exit or through
        /// Dispose.
        /// </summary>
        private readonly System.Threading.Timer _cursorTimer;
        private Point _mouseLastPosition;
        /// <summary>
        /// Counts consecutive ticks with an unchanged position: unchanged ticks at 1, 2 and 3
        /// seconds give 3, which exceeds 2 and hides the cursor.
        /// </summary>
        private int _mouseStayedCount;


        /// <summary>
        ///     Initializes a new instance of the <see cref="FullscreenWindow" /> class.
        /// </summary>
        /// <param name="playModules">The play modules.</param>
        /// <param name="previewKeyHandler">The preview key handler.</param>
        /// <param name="viewModel">The view model.</param>
        public FullscreenWindow(Grid playModules, KeyEventHandler previewKeyHandler, IVideoPlayerViewModel viewModel) {
            InitializeComponent();
            _cursorTimer = new System.Threading.Timer(CheckCursor, null, 0, 1000);
            Dispatcher.Invoke(new Action(() => RootGrid.Children.Add(playModules)));
            PreviewKeyDown += previewKeyHandler;
            VideoPlayer.ExitFullScreen += Player_ExitFullscreen;
            DataContext = viewModel;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the check is queued to the UI dispatcher instead of
        /// reading Mouse here.
        /// </summary>
        private void CheckCursor(object state) { Dispatcher.BeginInvoke(new Action(CheckCursorProc)); }

        private void Player_ExitFullscreen(object sender, EventArgs e) {
            if (_cursorTimer != null)
                _cursorTimer.Dispose();
            Mouse.OverrideCursor = null;
            VideoPlayer.ExitFullScreen -= Player_ExitFullscreen;
            // Detaches the hosted grid so that it can be added to another parent after this window
            // closes.
            RootGrid.Children.Clear();
            Close();
        }

        /// <summary>
        ///     Dispose
        /// </summary>
        public void Dispose() {
            if (_cursorTimer != null)
                _cursorTimer.Dispose();
        }

        /// <summary>
        /// Leaves the last position unchanged; the next tick sees the difference, resets the count
        /// and records the new point.
        /// </summary>
        private void FullscreenWindow_MouseMove(object sender, MouseEventArgs e) {
            var position = Mouse.GetPosition(RootGrid);
            if (_mouseLastPosition == position) {
                return;
            }

            Mouse.OverrideCursor = null;
        }

        private void FullscreenWindow_OnLoaded(object sender, RoutedEventArgs e) {
	        var screen = System.Windows.Forms.Screen.FromHandle((new WindowInteropHelper(Application.Current.MainWindow)).Handle);
	        // Placed on the main window's screen first, so that it maximizes there.
	        Left = screen.WorkingArea.Left;
	        Top = screen.WorkingArea.Top;

	        WindowState = System.Windows.WindowState.Maximized;

            // Moves keyboard focus into the window so that the preview key handler receives key
            // presses.
            RootGrid.Focus();
        }

        private void CheckCursorProc() {
            Point mouse = Mouse.GetPosition(RootGrid);
            if (mouse == _mouseLastPosition) {
                _mouseStayedCount++;
                if (_mouseStayedCount > 2)
                    Mouse.OverrideCursor = Cursors.None;
            }
            else {
                _mouseStayedCount = 0;
                _mouseLastPosition = mouse;
                Mouse.OverrideCursor = null;
            }
        }
    }
}
