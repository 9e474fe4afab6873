/*
 * Code-behind for the video settings page; it only loads the XAML layout and assigns no data
 * context here.
 */
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using Torlatro.Acplay.Client.Properties;
using Zensatec.Configuration;
using Torlatro.Acplay.ClientLibrary;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// Video.xaml 的交互逻辑
    /// </summary>
    public partial class Video : UserControl
    {
        public Video()
        {
            InitializeComponent();
        }
    }
}
