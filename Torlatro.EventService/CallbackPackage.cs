using System;
using System.Threading.Tasks;

namespace Torlatro.EventService
{
    /// <summary>
    /// Some of custom callbacks
    /// </summary>
    abstract class CallbackPackage
    {
        /// <summary>
        /// Enqueue compares this exactly against the raised type, so a subclass argument is
        /// rejected.
        /// </summary>
        public Type TypeInfo { get; set; }

        public abstract Task Invoke(object para);
    }

    /// <summary>
    /// Package of event's callback.
    /// Used to preserve event type info
    /// </summary>
    class CallbackPackage<T> : CallbackPackage
    {
        public Func<T, Task> Callback { get; set; }

        public override Task Invoke(object para)
        {
            if (Callback == null)
            {
                throw new Exception("Callback is empty");
            }
            // The cast throws InvalidCastException when the argument is not a T; Enqueue checks
            // TypeInfo first.
            return Callback((T)para);
        }
    }
}
