/*
 * Gives each event a string identifier and an Invoke extension that routes the event through
 * EventHub.
 */
using System;
using System.Threading.Tasks;

namespace Torlatro.EventService
{
    public abstract class EventBase
    {
        public abstract string Identify { get; }
    }

    public static class EventBaseExtension
    {
        /// <summary>
        /// T is the compile-time type, and Enqueue compares it exactly against the handler's
        /// registered type.
        /// </summary>
        public static Task Invoke<T>(this T eventObject, Exception exceptionWhenHandlerNotFound = null) where T : EventBase
        {
            return EventHub.Enqueue(eventObject.Identify, eventObject, exceptionWhenHandlerNotFound);
        }
    }
}
