/*
 * Code-behind for the user page: it attaches a UserViewModel at run time and routes the platform
 * menu's choices to that model's OAuth login command.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Torlatro.Injection.ModernUI;

namespace Torlatro.Acplay.Client.Pages.User
{
    /// <summary>
    /// User.xaml 的交互逻辑
    /// </summary>
    public partial class User : InjectedUserControl
    {
        public User()
        {
            this.InitializeComponent();

            // Returning in the designer leaves DataContext unset, so no view model is built there.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            this.DataContext = new UserViewModel();
        }
        /// <summary>
        /// 打开其他平台左键菜单
        /// </summary>
        private void ModernButton_Click(object sender, RoutedEventArgs e)
        {
            // A left click opens the button's context menu, which WPF otherwise opens only on a
            // right click.
            var cm = (sender as Button).ContextMenu;
            cm.IsOpen = true;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as UserViewModel).LoginOAuthCommand.Execute((e.Source as MenuItem).CommandParameter);
        }
    }
}
