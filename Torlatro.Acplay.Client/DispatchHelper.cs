/*
 * Runs a delegate on the WPF application's UI thread. If no Application exists, both methods
 * return without running the action. They run it inline when already on the UI thread or when
 * there is no dispatcher. Otherwise Invoke blocks until the action finishes, and BeginInvoke
 * queues it and returns at once.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// 用于在UI线程中执行方法的助手类
    /// </summary>
    public static class DispatchHelper
    {
        /// <summary>
        /// 同步方法，在UI线程中调用
        /// </summary>
        /// <param name="action">要执行的处理项目</param>
        /// <param name="priority">优先级</param>
        public static void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (Application.Current == null)  //编辑状态，当前没有Application实例
            {
                return;
            }

            Dispatcher dispatcher = Application.Current.Dispatcher;
            // Running inline on the UI thread means the dispatcher is not called from its own
            // thread.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.Invoke(action, priority);
        }

        /// <summary>
        /// 异步方法，在UI线程中调用
        /// </summary>
        /// <param name="action">要执行的处理项目</param>
        /// <param name="priority">优先级</param>
        public static void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (Application.Current == null)  //编辑状态，当前没有Application实例
            {
                return;
            }

            Dispatcher dispatcher = Application.Current.Dispatcher;
            // On the UI thread the action runs right away and is not queued, so the priority
            // argument has no effect.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.BeginInvoke(action, priority);
        }
    }
}
