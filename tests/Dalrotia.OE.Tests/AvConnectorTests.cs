/*
 * Runs the antivirus event path end to end. A SQLite database is built with two events, and the
 * repository serves them as an ACP resource on an in-process broker. The reader fetches the events
 * through that broker, and the publisher hands the chosen ones to a recording sender. Publishing
 * is asynchronous, so the test waits on the sender's signal before checking what was sent and the
 * last event id. That id is checked both in memory and in the settings file. Each test instance
 * gets its own temp folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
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
    public class AvConnectorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "oe-av-" + Guid.NewGuid().ToString("N"));

        public AvConnectorTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        // AV events read from the product's SQLite event database (AvEventRepository at antivirus:/activities),
        // read back over ACP (EventReader) and published (EventPublisher): only relevant events go out, and the last
        // sent id is kept.
        [Fact]
        public void EventsFromTheDatabaseArePublished()
        {
            var db = Path.Combine(dir, "events.db");
            using (var c = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
            {
                c.Open();
                // Both Types rows have TypeId 1 but different SourceIds, 2 and 4. Event 1 comes
                // from source 2 and event 2 from source 4, and only event 2 has a parameter row.
                // The test expects event 2 alone to be published.
                new SQLiteCommand("CREATE TABLE Events (EventsId INT, SourceId INT, TypeId INT, Task INT, Type INT, Date REAL, Msg INT);" +
                                  "CREATE TABLE Types (TypeId INT, SourceId INT, Name INT); CREATE TABLE Params (EventId INT, SortNumber INT, Value TEXT);" +
                                  "INSERT INTO Types VALUES (1, 2, 100); INSERT INTO Types VALUES (1, 4, 101);" +
                                  "INSERT INTO Events VALUES (1, 2, 1, 0, 1, 1500000000, 7); INSERT INTO Events VALUES (2, 4, 1, 0, 1, 1500000060, 8);" +
                                  "INSERT INTO Params VALUES (2, 0, 'C:\\eicar.com');", c).ExecuteNonQuery();
            }

            var broker = new AcpMessageBroker("launcher");
            var location = new ResourceLocation("antivirus", "/activities");
            var repository = new AvEventRepository();
            try
            {
                repository.Initialize(db, dir, 1, null);
                // Registering the repository at antivirus:/activities is what lets EventReader
                // reach it over ACP.
                broker.RegisterResource(location, new ResourceProvider<WinAvEvent>(repository, location, broker).HandleMessage);
                var sender = new Sender();
                var storage = new DataStorage(Path.Combine(dir, "settings.xml"));
                var publisher = new EventPublisher(new Connected(), storage, sender, new EventReader(broker));
                publisher.PublishExistingEventsAsync();

                // Waits up to 10 seconds for the asynchronous publish to reach the sender.
                Assert.True(sender.Sent.Wait(10000));
                var sent = sender.Events.Single();
                Assert.Equal(2, sent.EventId);
                Assert.Equal("C:\\eicar.com", sent.Parameters[0]);
                Assert.Equal("2017-07-14T02:41:00", sent.Date);
                Assert.Equal(2, publisher.LastSentEventId);
                // The id is persisted as a string under the LastAvEventId key.
                Assert.Equal("2", storage.GetApplicationProperty("LastAvEventId"));
            }
            finally
            {
                // The repository is disposed in finally, so it is released whatever the assertions
                // do.
                repository.Dispose();
            }
        }

        private class Sender : IEventSender
        {
            public readonly ManualResetEventSlim Sent = new ManualResetEventSlim();
            public IList<WinAvEvent> Events;

            public void SendAsync(IList<WinAvEvent> events, SendResultHandler resultHandler)
            {
                // The success callback runs before Sent is set, so anything the publisher does
                // synchronously on success is finished when the test wakes.
                Events = events;
                resultHandler(true);
                Sent.Set();
            }
        }

        private class Connected : IBackendConnectionStateProvider
        {
            /// <summary>
            /// Subscriptions are dropped, since the state never changes.
            /// </summary>
            public event EventHandler<StatusChangedEventArgs<ConnectionState>> ConnectionStateChanged { add { } remove { } }

            public ConnectionState ConnectionState => ConnectionState.Connected;

            public bool CanUserAuthenticate => true;
        }
    }
}
