using System.Windows;
using System.Windows.Controls;

namespace Torlatro.Acplay.Client.Pages
{
    /// <summary>
    /// Interaction logic for FilterPage.xaml
    /// </summary>
    public partial class FilterPage : UserControl
    {
        /// <summary>
        /// This page holds no logic of its own.
        /// </summary>
        public FilterPage()
        {
            InitializeComponent();
        }
    }
}
