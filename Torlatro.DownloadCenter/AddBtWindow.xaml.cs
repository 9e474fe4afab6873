/*
 * Dialog code-behind that binds a supplied AddBtWindowViewModel and reports OK or Cancel to its
 * caller through DialogResult.
 */
namespace Torlatro.DownloadCenter
{
    using Injection.ModernUI;

    /// <summary>
    /// AddBtWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddBtWindow : InjectedModernWindow
    {
        private readonly AddBtWindowViewModel m_vm;

        public AddBtWindow(AddBtWindowViewModel vm)
        {
            m_vm = vm;
            // DataContext is set after InitializeComponent so the bindings built from the XAML
            // resolve against the view model.
            this.InitializeComponent();
            DataContext = m_vm;
        }

        private void OkButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
