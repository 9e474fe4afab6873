using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages.Settings
{
    /// <summary>
    /// CommentAppearance.xaml 的交互逻辑
    /// </summary>
    public partial class CommentAppearance : UserControl
    {
        /// <summary>
        /// The view model comes from the XAML DataContext element, so none is set here.
        /// </summary>
        public CommentAppearance()
        {
            InitializeComponent();
        }
    }
}
