/*
 * Connects a WPF WebBrowser to the COM event interface of the ActiveX browser inside it, so page
 * requests for a new window surface as a .NET event. The connection point and the cookie from
 * Advise are kept as fields, and Disconnect both unsubscribes from Navigated and unadvises the
 * sink.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Controls;

namespace Torlatro.DownloadCenter.Browser.Helper
{
    /// <summary>
    /// Listens to the browser's ActiveX events for a page that asks for a new window. NewWindow is raised
    /// with the WebBrowser as sender; setting Cancel keeps the window from opening. The events are joined
    /// once the control exists, at its first navigation.
    /// </summary>
    public class WebBrowserHelper
    {
        private readonly WebBrowser m_webBrowser;
        private IConnectionPoint m_connectionPoint;
        private int m_cookie;

        public WebBrowserHelper(WebBrowser webBrowser)
        {
            m_webBrowser = webBrowser;
            m_webBrowser.Navigated += OnNavigated;
        }

        public event EventHandler<CancelEventArgs> NewWindow;

        public void Disconnect()
        {
            m_webBrowser.Navigated -= OnNavigated;
            if (m_connectionPoint != null)
            {
                m_connectionPoint.Unadvise(m_cookie);
                m_connectionPoint = null;
            }
        }

        private void OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Once connected, later navigations return here, so only one sink is ever advised.
            if (m_connectionPoint != null)
            {
                return;
            }
            // The ActiveX object sits in a non-public WebBrowser field read by reflection; if the
            // field is missing or the object lacks IConnectionPointContainer, the method returns
            // and tries again on the next navigation.
            var field = m_webBrowser.GetType().GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            var container = (field == null ? null : field.GetValue(m_webBrowser)) as IConnectionPointContainer;
            if (container == null)
            {
                return;
            }
            var events = typeof(DWebBrowserEvents2).GUID;
            container.FindConnectionPoint(ref events, out m_connectionPoint);
            // The cookie returned by Advise is what Disconnect later passes to Unadvise.
            m_connectionPoint.Advise(new EventSink(this), out m_cookie);
        }

        private bool OnNewWindow()
        {
            var args = new CancelEventArgs();
            var handler = NewWindow;
            if (handler != null)
            {
                handler(m_webBrowser, args);
            }
            // With no subscriber Cancel stays false and the window opens.
            return args.Cancel;
        }

        /// <summary>
        /// The browser's event interface; only the new-window event is taken.
        /// </summary>
        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface DWebBrowserEvents2
        {
            [DispId(251)]
            void NewWindow2([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel);
        }

        [ClassInterface(ClassInterfaceType.None)]
        private sealed class EventSink : DWebBrowserEvents2
        {
            private readonly WebBrowserHelper m_helper;

            public EventSink(WebBrowserHelper helper)
            {
                m_helper = helper;
            }

            /// <summary>
            /// The ref cancel flag goes back to the browser, so a handler that sets Cancel
            /// suppresses the window.
            /// </summary>
            public void NewWindow2(ref object ppDisp, ref bool cancel)
            {
                cancel = m_helper.OnNewWindow();
            }
        }
    }
}
