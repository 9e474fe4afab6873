/*
 * Hosts the download list view: the constructor builds a DownloadCenterViewModel and makes it the
 * data context, PauseTimer and ResumeTimer forward to its refresh timer, and the context-menu
 * handlers pass the clicked row's TaskItem to the view model's start, pause and delete commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Torlatro.Injection.ModernUI;

namespace Torlatro.DownloadCenter
{
    public partial class DownloadCenter : InjectedUserControl
    {

        /// <summary>
        /// Stays null in the designer, so the timer and menu methods rely on the running
        /// application having created it.
        /// </summary>
        private DownloadCenterViewModel m_downloadCenterViewModel;

        public DownloadCenter()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_downloadCenterViewModel = new DownloadCenterViewModel(null);
                DataContext = m_downloadCenterViewModel;
            }
        }

        public void PauseTimer()
        {
            m_downloadCenterViewModel.PauseRefreshTimer();
        }

        public void ResumeTimer()
        {
            m_downloadCenterViewModel.ResumeRefreshTimer();
        }

        #region MenuEvent

        private void MenuStart_OnClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // A CommandParameter that is not a TaskItem reaches the command as null.
            var taskItem = menuItem.CommandParameter as TaskItem;
            m_downloadCenterViewModel.StartCommand.Execute(taskItem);
        }

        private void MenuPause_OnClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var taskItem = menuItem.CommandParameter as TaskItem;
            m_downloadCenterViewModel.PauseCommand.Execute(taskItem);
        }

        private void MenuDelete_OnClick(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var taskItem = menuItem.CommandParameter as TaskItem;
            m_downloadCenterViewModel.DeleteCommand.Execute(taskItem);
        }

        #endregion

    }
}
