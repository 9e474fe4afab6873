/*
 * Routes events by string name to one async handler per name, and checks that the caller's
 * parameter type matches the type the handler was registered with. Registering a handler replaces
 * any earlier one for that name and starts that name's availability callbacks on a separate task.
 * An event with no handler either throws the exception the caller supplied or is sent again under
 * the HandlerNotFound name, with the missing name as a string parameter.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Torlatro.EventService
{
    public static class EventHub
    {
        /// <summary>
        /// Name used to report unhandled events; Enqueue never reports this name itself, which
        /// keeps the fallback from recursing.
        /// </summary>
        const string HANDLER_NOT_FOUND = "HandlerNotFound";

        // Use Dictionary to store "Event name - Handler" binding registerations
        static readonly ConcurrentDictionary<string, CallbackPackage> m_handlers =
            new ConcurrentDictionary<string, CallbackPackage>();
        /// <summary>
        /// Add event's listener and remove duplicated ones
        /// </summary>
        /// <param name="identify">event's name</param>
        /// <param name="callback">a Task handling message.</param>
        public static void RegisterEventHandler<T>(string identify, Func<T, Task> callback)
        {
            // A blank name and a null callback are both rejected before anything is stored.
            if (string.IsNullOrWhiteSpace(identify) || callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            Console.WriteLine("Register EventHandler: {0}", identify);

            // Update handler
            m_handlers[identify] = new CallbackPackage<T>()
            {
                Callback = callback,
                TypeInfo = typeof(T)
            };

            // Invokes handler avaliable callback
            if (m_callbacks.ContainsKey(identify) && m_callbacks[identify] != null)
            {
                Console.WriteLine("Handler avaliable callback: {0}", identify);
                // The lambda reads the delegate again when it runs, so it also picks up callbacks
                // added after this check.
                TaskEx.Run(new Action(() => { m_callbacks[identify](); }));
            }
        }

        // Callbacks which called after handler is avaliable (even from begining)
        static readonly ConcurrentDictionary<string, Action> m_callbacks = new ConcurrentDictionary<string, Action>();
        /// <summary>
        /// Callbacks for one name are chained into a single multicast delegate. They fire on each
        /// later RegisterEventHandler for that name, but not for a handler that is already
        /// registered.
        /// </summary>
        public static void RegisterHandlerAvaliableCallback(string identify, Action callback)
        {
            Console.WriteLine("Register event avaliable callback: {0}", identify);
            if (!m_callbacks.ContainsKey(identify))
            {
                m_callbacks[identify] = callback;
            }
            else
            {
                m_callbacks[identify] += callback;
            }
        }

        /// <summary>
        /// Awaits the handler's Task, so the caller's await finishes only when the handler does,
        /// and the handler's exceptions reach the caller.
        /// </summary>
        public static async Task Enqueue<T>(string identify, T parameter, Exception exceptionWhenHandlerNotFound = null)
        {
            Console.WriteLine("Enqueue Event: {0}: {1}", identify, parameter == null ? "" : parameter.ToString());
            if (m_handlers.ContainsKey(identify))
            {
                var handler = m_handlers[identify];
                // The match is exact. For example, a LoadEvent held in an EventBase variable gives
                // T = EventBase, so this throws even though the handler takes LoadEvent.
                if (handler.TypeInfo != typeof(T))
                {
                    throw new InvalidCastException(string.Format("Parameter type {0} expected. Actual is: {1}", handler.TypeInfo.FullName, typeof(T).FullName));
                }
                await handler.Invoke(parameter);
            }
            else if(identify != HANDLER_NOT_FOUND)
            {
                // An exception supplied by the caller replaces the fallback event.
                if (exceptionWhenHandlerNotFound != null)
                {
                    Console.WriteLine("Handler not found: {0}. Throw exception: {1}", identify, exceptionWhenHandlerNotFound.GetType().FullName);
                    throw exceptionWhenHandlerNotFound;
                }
                else
                {
                    Console.WriteLine("Handler not found: {0}", identify);
                    // For example, an unhandled "Load" becomes Enqueue("HandlerNotFound", "Load")
                    // with T = string, so a fallback handler must be registered for string. If no
                    // fallback handler exists, the name check stops a second report.
                    await Enqueue(HANDLER_NOT_FOUND, identify);
                }
            }
        }
    }
}
