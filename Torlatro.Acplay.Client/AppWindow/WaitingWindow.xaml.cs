/*
 * Shows a waiting window with optional tip text and closes it once a given task has finished. A
 * thread-pool timer checks the task every 500 ms. Because the check runs off the UI thread, Close
 * is queued through the Dispatcher.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Torlatro.Injection.ModernUI;

// ReSharper disable once CheckNamespace
namespace Torlatro.Acplay.Client.AppWindow
{
    public partial class WaitingWindow
    {
        private Task executingTask;
        private Timer pollTimer;
        public WaitingWindow(Task executingTask, string tipText = "")
        {
            InitializeComponent();
            // In the designer no task is stored and no timer is started.
            if(DesignerProperties.GetIsInDesignMode(this))
                return;
            this.executingTask = executingTask;
            if (!string.IsNullOrWhiteSpace(tipText))
            {
                textProgress.Text = tipText;
            }

            // A due time of 0 makes the first check run right away, then every 500 ms.
            pollTimer = new Timer(pollTimer_Handler, null, 0, 500);
            // The timer ends with the window, whether the task or the user closes it.
            Closed += (sender, e) => pollTimer.Dispose();
        }
        
        private void pollTimer_Handler(object state)
        {            
            // A null task is never checked, so in that case only the user can close the window.
            if (executingTask == null)
            {
                return;    
            }
            
            if (executingTask.IsCompleted || executingTask.IsCanceled || executingTask.IsFaulted)
            {
                // Clearing the task makes later ticks return early, so Close is queued only once.
                executingTask = null;
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }
    }
}
