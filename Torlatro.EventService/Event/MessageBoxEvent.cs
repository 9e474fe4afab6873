/*
 * Describes a message box request routed under the "MessageBox" identifier. The handler receives
 * this same object, so it can store the chosen button in MessageBoxResult for the caller to read
 * after awaiting Invoke.
 */
using System.Windows;

namespace Torlatro.EventService.Event
{
    public class MessageBoxEvent : EventBase
    {
        public MessageBoxEvent(string message, string title = "", MessageBoxButton messageBoxButton = MessageBoxButton.OK)
        {
            Message = message;
            Title = title;
            MessageBoxButton = messageBoxButton;
        }

        public string Message { get; set; }
        public string Title { get; set; }
        public MessageBoxButton MessageBoxButton { get; set; }
        /// <summary>
        /// Keeps its enum default until a handler assigns it.
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; set; }

        // ID
        public override string Identify
        {
            get
            {
                return "MessageBox";
            }
        }
    }
}
