/*
 * Exception a caller can pass to Invoke for a missing handler.
 */
using System;

namespace Torlatro.EventService
{
    public class EventHandlerNotFoundException : Exception
    {
        public EventHandlerNotFoundException()
        {
        }
    }
}
