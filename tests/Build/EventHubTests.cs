/*
 * EventHub is a static registry of handlers by name, shared by the whole process, so these tests
 * use their own "Tests." names to stay clear of other registrations.
 */
using System;
using System.Threading.Tasks;
using Torlatro.EventService;
using Torlatro.EventService.Event;
using Xunit;

namespace Torlatro.Tests.Build
{
    public class EventHubTests
    {
        [Fact]
        public async Task RaisedEventReachesItsHandler()
        {
            string[] received = null;
            EventHub.RegisterEventHandler<LoadEvent>("Tests.Load", e => { received = e.FilesOrUrl; return Task.FromResult(0); });
            await EventHub.Enqueue("Tests.Load", new LoadEvent("a.mp4", "b.mp4"));
            Assert.Equal(new[] { "a.mp4", "b.mp4" }, received);
        }

        [Fact]
        public async Task ParameterOfAnotherTypeIsRefused()
        {
            EventHub.RegisterEventHandler<LoadEvent>("Tests.Typed", e => Task.FromResult(0));
            // The parameter's type is checked against the handler's LoadEvent when the event is
            // enqueued, so a string throws InvalidCastException.
            await Assert.ThrowsAsync<InvalidCastException>(() => EventHub.Enqueue("Tests.Typed", "text"));
        }

        [Fact]
        public async Task UnhandledEventIsReroutedOrThrows()
        {
            string missing = null;
            // A handler registered under the name HandlerNotFound receives the name of an event
            // that has no handler.
            EventHub.RegisterEventHandler<string>("HandlerNotFound", name => { missing = name; return Task.FromResult(0); });
            await EventHub.Enqueue("Tests.Nobody", 1);
            Assert.Equal("Tests.Nobody", missing);
            // When an exception is passed as the third argument, the same unhandled name throws
            // that exception type, even though HandlerNotFound is registered.
            await Assert.ThrowsAsync<EventHandlerNotFoundException>(() => EventHub.Enqueue("Tests.Nobody", 1, new EventHandlerNotFoundException()));
        }
    }
}
