/*
 * Runs an action on the application's dispatcher thread, either synchronously with Invoke, which
 * blocks the caller until it is done, or queued with BeginInvoke.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Torlatro.DownloadCenter
{
    /// <summary>
    /// 调度器封装
    /// </summary>
    public static class DispatchHelper
    {
        public static void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // With no current Application, the action is dropped without running.
            if (Application.Current == null)
            {
                return;
            }
            Dispatcher dispatcher = Application.Current.Dispatcher;

            // On the UI thread, or with no dispatcher, the action runs inline at once, so the
            // priority is ignored.
            if (dispatcher == null || dispatcher.CheckAccess()) // we are already on the dispatcher thread
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action, priority); // and wait for the result
            }
        }

        public static void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (Application.Current == null)
            {
                return;
            }
            Dispatcher dispatcher = Application.Current.Dispatcher;

            // Same inline rule as Invoke, so BeginInvoke called on the UI thread still runs
            // synchronously.
            if (dispatcher == null || dispatcher.CheckAccess()) // we are already on the dispatcher thread
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action, priority); // invoke asynchronously
            }
        }
    }
}
