/*
 * A settings page with no logic beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages
{
    public partial class SettingsCenter : UserControl
    {
        public SettingsCenter() {
            InitializeComponent();
        }
    }
}
