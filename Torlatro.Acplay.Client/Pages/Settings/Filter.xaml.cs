/*
 * Code-behind for the filter settings page. Unlike the connection page, it creates its
 * FilterViewModel in the Loaded handler, so a fresh view model is assigned each time the control
 * loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// Filter.xaml 的交互逻辑
    /// </summary>
    public partial class Filter : UserControl
    {
        public Filter()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = new Acplay.Client.Pages.Settings.FilterViewModel();
        }
    }
}
