/*
 * Code-behind for the screenshot settings page; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// SaveScreen.xaml 的交互逻辑
    /// </summary>
    public partial class SaveScreen : UserControl
    {
        public SaveScreen()
        {
            InitializeComponent();
        }
    }
}
