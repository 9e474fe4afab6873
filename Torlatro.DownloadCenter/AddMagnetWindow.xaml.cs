/*
 * Code-behind for the magnet dialog: it hands the view model a CloseAction that ends the dialog
 * with DialogResult true, while Cancel ends it with false.
 */
using System.Windows;

namespace Torlatro.DownloadCenter
{
    using Injection.ModernUI;

    /// <summary>
    /// AddMagnetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddMagnetWindow : InjectedModernWindow
    {
        private readonly AddMagnetWindowViewModel m_addMagnetWindowViewModel;

        public AddMagnetWindow(AddMagnetWindowViewModel addMagnetWindowViewModel)
        {
            m_addMagnetWindowViewModel = addMagnetWindowViewModel;
            InitializeComponent();
            // Set before DataContext so the view model can close the window once its parse
            // succeeds.
            m_addMagnetWindowViewModel.CloseAction = () =>
                {
                    DialogResult = true;
                    Close();
                };
            DataContext = m_addMagnetWindowViewModel;
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
