using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Xunit;

namespace Dalrotia.OE.Tests
{
    // AV events on their way to the backend (EventReader, EventPublisher): a read that fails and an event that
    // arrives during a catch-up read.
    public class AvEventPublishingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "oe-av-" + Guid.NewGuid().ToString("N"));

        public AvEventPublishingTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        // With the AV's event store not published (AV not running), the broker refuses the read at once: the
        // reader still reports (no events), so the publisher's catch-up ends and can run again.
        [Fact]
        public void RefusedReadReportsNoEvents()
        {
            var reader = new EventReader(new AcpMessageBroker("launcher")) { Timeout = TimeSpan.FromMinutes(5) };
            var done = new ManualResetEventSlim();
            List<WinAvEvent> read = null;

            reader.ReadAsync(0, events => { read = events; done.Set(); });

            Assert.True(done.Wait(10000));
            Assert.Empty(read);
        }

        // An event that arrives while the catch-up read is still running is published too.
        [Fact]
        public void EventArrivingDuringCatchUpIsPublished()
        {
            var reader = new PendingReader();
            var sender = new Sender();
            var publisher = new EventPublisher(new Connected(), new DataStorage(Path.Combine(dir, "settings.xml")), sender, reader);
            publisher.Start();

            reader.Raise(new WinAvEvent { EventId = 1, TypeId = 2 });
            reader.Raise(new WinAvEvent { EventId = 2, TypeId = 2 });
            reader.Pending(new List<WinAvEvent> { new WinAvEvent { EventId = 1, TypeId = 2 } });

            Assert.Equal(new long[] { 1, 2 }, sender.Sent.Select(e => e.EventId));
            Assert.Equal(2, publisher.LastSentEventId);
        }

        private class PendingReader : IEventReader
        {
            public ReadResultHandler Pending;

            public event EventHandler<EventArgs<WinAvEvent>> EventCreated;

            public void ReadAsync(long lastEventId, ReadResultHandler resultHandler) => Pending = resultHandler;

            public void Raise(WinAvEvent avEvent) => EventCreated?.Invoke(this, new EventArgs<WinAvEvent>(avEvent));
        }

        private class Sender : IEventSender
        {
            public readonly List<WinAvEvent> Sent = new List<WinAvEvent>();

            public void SendAsync(IList<WinAvEvent> events, SendResultHandler resultHandler)
            {
                Sent.AddRange(events);
                resultHandler(true);
            }
        }

        private class Connected : IBackendConnectionStateProvider
        {
            public event EventHandler<StatusChangedEventArgs<ConnectionState>> ConnectionStateChanged { add { } remove { } }

            public ConnectionState ConnectionState => ConnectionState.Connected;

            public bool CanUserAuthenticate => true;
        }
    }
}
