using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Torlatro.EventService;
using Screen = System.Windows.Forms.Screen;

// ReSharper disable InconsistentNaming
namespace Torlatro.Acplay.Client.Player
{
    /// <summary>
    ///     TransparentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransparentWindow
    {
        /// <summary>
        /// Canvas supplied by the caller; it is attached to RootGrid on load and detached again
        /// when the window closes.
        /// </summary>
        private readonly Canvas _dmCanvas;

        public TransparentWindow(Canvas dmCanvas)
        {
            _dmCanvas = dmCanvas;
            InitializeComponent();
        }

        private void TransparentWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Finds the screen showing the application's main window, so this overlay covers that
            // same display.
            var mainWindow = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            var screen = Screen.FromHandle(mainWindow);
            // The primary screen is covered by maximizing; any other screen gets its working-area
            // position and size copied explicitly.
            if (screen.Primary)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                Top = screen.WorkingArea.Top;
                Left = screen.WorkingArea.Left;
                Width = screen.WorkingArea.Width;
                Height = screen.WorkingArea.Height;
            }
            RootGrid.Children.Add(_dmCanvas);
        }

        private void TransparentWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Removing the canvas detaches it from this window, so the caller can place it under
            // another parent, since a WPF element has only one parent.
            RootGrid.Children.Clear();
        }

        private async void TransparentWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // CapsLock toggles the grid and announces the new state on the internal event
                // channel.
                case Key.CapsLock:
                    if (RootGrid.Visibility == Visibility.Collapsed)
                    {
                        // Shows the grid again by giving it the window's own visibility value.
                        RootGrid.Visibility = Visibility;
                        await
                            EventHub.Enqueue(CommonDefinition.InternalEventChannel, InternalEvent.ShowDanmaku);
                    }
                    else
                    {
                        RootGrid.Visibility = Visibility.Collapsed;
                        await
                            EventHub.Enqueue(CommonDefinition.InternalEventChannel, InternalEvent.HideDanmaku);
                    }
                    break;
                // Escape closes the window, which runs the closing handler above.
                case Key.Escape:
                    Close();
                    break;
            }
        }
    }
}
