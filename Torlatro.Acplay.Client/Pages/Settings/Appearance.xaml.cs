/*
 * Code-behind for the Appearance settings page, which only loads its XAML; any behaviour lives
 * outside this class.
 */
using FirstFloor.ModernUI.Presentation;
using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// Appearance.xaml 的交互逻辑
    /// </summary>
    public partial class Appearance
    {
        #region Construct

        public Appearance()
        {
            InitializeComponent();
        }

        #endregion
    }
}
