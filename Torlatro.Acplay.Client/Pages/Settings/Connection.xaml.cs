/*
 * Code-behind for the connection settings page. It loads the XAML and binds it to a new
 * ConnectionViewModel built from the saved connection configuration.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// Connection.xaml 的交互逻辑
    /// </summary>
    public partial class Connection : UserControl
    {
        public Connection()
        {
            InitializeComponent();
            DataContext = new ConnectionViewModel();
        }
    }
}
