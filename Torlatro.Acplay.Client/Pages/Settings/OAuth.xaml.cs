/*
 * Code-behind for the OAuth settings view; it only loads the content defined in XAML.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FirstFloor.ModernUI.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// OAuth.xaml 的交互逻辑
    /// </summary>
    public partial class OAuth : UserControl
    {
        public OAuth()
        {
            InitializeComponent();
        }
    }
}
