/*
 * Tests ACP messaging from end to end. Small in-memory repositories are put behind providers, the
 * providers are registered on a broker, and requests pass through the broker's callback-based
 * DispatchRequest. Some requests are first written to ACP JSON and read back, so the provider sees
 * them as they would arrive from another process. Other tests check location matching, filter
 * parsing, the LiteDB caches surviving a reopen of their file, and two brokers exchanging a
 * request over duplex named pipes. Each test builds its own brokers, and temp files and pipe names
 * get GUIDs, so tests share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Caching;
using Dalrotia.Acp.Caching.LiteDb;
using Dalrotia.Acp.Caching.SmartCache;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Xunit;

namespace Dalrotia.Acp.Tests
{
    /// <summary>
    /// Serialized with the member name "name", which is why the settings test looks for
    /// "attributes":{"name":"a"} in the response JSON.
    /// </summary>
    [DataContract]
    public class Item
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Repository for one resource whose value sits in a public field, so a test can read what an
    /// update stored; Update always replaces the reference and reports success.
    /// </summary>
    internal class SettingsRepository : ISingleResourceRepository<Item>
    {
        public Item Current = new Item { Name = "a" };

        public Item Get() => Current;

        public bool Update(Item resource) { Current = resource; return true; }
    }

    internal class ItemsRepository : BaseResourceRepository<Item>
    {
        /// <summary>
        /// Seed data: ids "1" and "2" named x and y, which the filter test and the named-pipe test
        /// both rely on.
        /// </summary>
        public readonly List<Resource<Item>> Items = new List<Resource<Item>>
        {
            new Resource<Item> { Id = "1", Type = "item", Attributes = new Item { Name = "x" } },
            new Resource<Item> { Id = "2", Type = "item", Attributes = new Item { Name = "y" } }
        };

        /// <summary>
        /// Parses the filter text into parameters and applies them to the in-memory list; the
        /// collection test expects filter[name]=y to leave only the item with id "2".
        /// </summary>
        public override List<Resource<Item>> ReadAll(string filter) => AcpFilterHelper.ApplyAcpRequestFilter(Items, AcpRequestParameterParser.Parse(filter)).ToList();

        public override Resource<Item> Create(Resource<Item> resource)
        {
            // Overwrites any id the caller set with the next count: with the two seed items the
            // first created resource becomes "3".
            resource.Id = (Items.Count + 1).ToString();
            Items.Add(resource);
            // Raised only after the resource is in the list, so a handler that reads Items already
            // sees it.
            OnCreated(new CreatedEventArgs<Item>(resource.Attributes, resource.Id, resource.Type));
            return resource;
        }
    }

    public class AcpTests
    {
        /// <summary>
        /// Returns whatever the callback captured, or null if the broker has not called it back by
        /// the time DispatchRequest returns; the pipe test therefore waits on an event instead of
        /// using this helper.
        /// </summary>
        private static Response Send(IAcpMessageBroker broker, Request request)
        {
            Response response = null;
            broker.DispatchRequest(request, r => response = r);
            return response;
        }

        // A request as it arrives from another process: written to ACP JSON and read back.
        private static Request OverTheWire(Request request) => new Request(AcpMessageSerializer.Instance.DeserializeFromJson(request.ToJson()));

        /// <summary>
        /// Reads the seeded value "a", then posts "b" in serialized form and expects the repository
        /// to hold the new value.
        /// </summary>
        [Fact]
        public void SingleResourceIsReadAndUpdatedThroughTheBroker()
        {
            var broker = new AcpMessageBroker("launcher");
            var repository = new SettingsRepository();
            var provider = new SingleResourceProvider<Item>(repository, broker);
            // Routes every request for launcher/settings to the provider's handler; without this
            // the broker answers 404, as the unregistered-location test shows.
            broker.RegisterResource(new ResourceLocation("launcher", "/settings"), provider.HandleMessage);

            var get = Send(broker, Request.Create("GET", "launcher", "/settings"));
            Assert.Equal(HttpStatusCode.OK, get.StatusCode);
            Assert.Contains("\"attributes\":{\"name\":\"a\"}", get.ToJson());

            var post = OverTheWire(Request.Create("POST", "launcher", "/settings", new Resource<Item> { Attributes = new Item { Name = "b" } }));
            Assert.Equal(HttpStatusCode.OK, Send(broker, post).StatusCode);
            Assert.Equal("b", repository.Current.Name);
        }

        /// <summary>
        /// PATCH is a verb the single-resource provider does not take, so the test expects 405; a
        /// POST with no resource, once serialized, expects 400.
        /// </summary>
        [Fact]
        public void SingleResourceAnswersUnknownVerbWith405AndEmptyBodyWith400()
        {
            var broker = new AcpMessageBroker("launcher");
            var provider = new SingleResourceProvider<Item>(new SettingsRepository(), broker);
            broker.RegisterResource(new ResourceLocation("launcher", "/settings"), provider.HandleMessage);

            Assert.Equal(HttpStatusCode.MethodNotAllowed, Send(broker, Request.Create("PATCH", "launcher", "/settings")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send(broker, OverTheWire(Request.Create("POST", "launcher", "/settings"))).StatusCode);
        }

        /// <summary>
        /// The subscription is made before the POST so that the creation is caught; the test reads
        /// notified right after Send, so it expects the notification to be delivered before Send
        /// returns.
        /// </summary>
        [Fact]
        public void CollectionIsFilteredAndCreationIsNotifiedToSubscriber()
        {
            var broker = new AcpMessageBroker("launcher");
            var location = new ResourceLocation("launcher", "/items");
            var provider = new ResourceProvider<Item>(new ItemsRepository(), location, broker);
            broker.RegisterResource(location, provider.HandleMessage);
            Notification<Item> notified = null;
            broker.CreateSubscription<Item>(location, n => notified = n);

            CollectionResponse<Item> collection = null;
            // The typed overload hands back a CollectionResponse; the filter travels in the
            // location's query string.
            broker.DispatchRequest<Item>(Request.Create("GET", "launcher", "/items?filter[name]=y"), r => collection = r);
            Assert.Equal("2", collection.Payload.Data.Single().Id);

            // Goes through JSON like a remote request; the created item gets id "3" and the test
            // expects 201 Created with a POST notification carrying its name.
            var created = Send(broker, OverTheWire(Request.Create("POST", "launcher", "/items", new Resource<Item> { Type = "item", Attributes = new Item { Name = "z" } })));
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            Assert.Equal("POST", notified.Verb);
            Assert.Equal("z", notified.Payload.Data.Attributes.Name);
        }

        [Fact]
        public void RequestForUnregisteredLocationGets404()
        {
            var response = Send(new AcpMessageBroker("launcher"), Request.Create("GET", "launcher", "/nothing"));
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            // The test accepts either no payload at all or an error document as the body of the
            // 404.
            Assert.True(Response<Item>.ConvertFrom(response).Payload == null || ((Document)response.Payload).IsError());
        }

        /// <summary>
        /// The test expects host names to match regardless of case, a sub-path with a query such as
        /// /apps/1?x=y to match /apps, a path merely starting with the same letters such as
        /// /apps-old not to match, and the same path with different filter values not to match
        /// either.
        /// </summary>
        [Fact]
        public void LocationsMatchSubPathsAndFiltersParse()
        {
            var apps = new ResourceLocation("launcher", "/apps");
            Assert.True(apps.CheckMatch(new ResourceLocation("LAUNCHER", "/apps/1?x=y")));
            Assert.False(apps.CheckMatch(new ResourceLocation("launcher", "/apps-old")));
            Assert.False(new ResourceLocation("launcher", "/apps?filter[usersid]=a").CheckMatch(new ResourceLocation("launcher", "/apps?filter[usersid]=b")));

            // Two parameters are expected: "filter[type]!=free" gives property type with the
            // NotEqual operator, and the plain "usersid=S-1" gives value "S-1".
            var filter = AcpRequestParameterParser.Parse("?filter[type]!=free&usersid=S-1");
            Assert.Equal(AcpRequestParameter.OperatorType.NotEqual, filter[0].Operator);
            Assert.Equal("type", filter[0].Property);
            Assert.Equal("S-1", filter[1].Value);
        }

        [Fact]
        public void LiteDbCacheStoresAndReadsBackResources()
        {
            // A GUID in the name keeps parallel runs apart; the finally block deletes the file
            // even when an assertion fails.
            var file = Path.Combine(Path.GetTempPath(), "acp-test-" + Guid.NewGuid() + ".litedb");
            try
            {
                using (var cache = new CacheDataAccess(file))
                {
                    Assert.True(cache.Create("items", new SmartCacheEntry<Item> { Id = "7", Resource = new Resource<Item> { Id = "7", Attributes = new Item { Name = "cached" } } }));
                    Assert.Equal("cached", cache.Get<Item>("items", e => e.Id == "7").Resource.Attributes.Name);
                    // The test expects a location whose path has no leading slash to be refused by
                    // Create.
                    Assert.False(cache.Create("locations", new SmartCacheResourceLocation { Id = "x", ResourceLocation = new ResourceLocation("backend", "no-slash") }));
                }

                var location = new ResourceLocation("backend", "/v2/apps");
                // The entry is written with one storage instance and read with a new one after the
                // first is disposed, so the test checks what reached the file, not an in-memory
                // copy; the expiry an hour ahead keeps the entry from being stale when it is read.
                using (var storage = new LiteDbStorage(file))
                {
                    storage.AddOrUpdate(location, new CacheEntry(Response.Create(Guid.NewGuid().ToString(), HttpStatusCode.OK, new Resource<Item> { Id = "1", Attributes = new Item { Name = "app" } }), DateTime.UtcNow.AddHours(1)));
                }

                using (var storage = new LiteDbStorage(file))
                {
                    Assert.True(storage.TryGetValue(location, out var entry));
                    Assert.Equal("app", Response<Item>.ConvertFrom(entry.Response).Payload.Data.Attributes.Name);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RequestAndResponseCrossTheNamedPipe_AfterAFirstConnectBeforeTheServerWasThere()
        {
            var server = new AcpMessageBroker("launcher");
            var items = new ResourceLocation("launcher", "/items");
            var provider = new ResourceProvider<Item>(new ItemsRepository(), items, server);
            server.RegisterResource(items, provider.HandleMessage);
            var client = new AcpMessageBroker("speedup");
            // The client needs a channel of its own under a different pipe name, since it both
            // connects out and can be called back.
            var clientChannel = StartChannel(client, "acp-test-" + Guid.NewGuid().ToString("N"), out var clientAdapter);
            var serverPipe = "acp-test-" + Guid.NewGuid().ToString("N");
            // A client started before its server: the connect leaves it Closed, and a reconnect (as the tray's ReconnectBehaviour
            // makes while Closed) joins the server once it is there.
            clientAdapter.Connect("launcher", serverPipe);
            Assert.Equal(NamedPipeConnectionState.Closed, clientAdapter.ConnectionState);
            var serverChannel = StartChannel(server, serverPipe, out _);
            try
            {
                // The server channel now exists, so the reconnect is expected to reach Connected
                // where the first connect could not.
                clientAdapter.Reconnect();
                Assert.Equal(NamedPipeConnectionState.Connected, clientAdapter.ConnectionState);
                // The server's registered resources reach the client only some time after
                // connecting, so the test polls up to 100 times 50 ms, about 5 seconds, before
                // dispatching.
                for (var i = 0; i < 100 && !client.IsResourceRegistered(items); i++) Thread.Sleep(50);

                // The reply comes back over the pipe on another thread, so the test blocks on an
                // event for up to 5 seconds instead of reading a captured value at once.
                var received = new ManualResetEvent(false);
                CollectionResponse<Item> response = null;
                client.DispatchRequest<Item>(Request.Create("GET", "launcher", "/items"), r => { response = r; received.Set(); });
                Assert.True(received.WaitOne(5000));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The names come back in the seed order, x then y.
                Assert.Equal(new[] { "x", "y" }, response.Payload.Data.Select(d => d.Attributes.Name));
            }
            finally
            {
                // The adapter is disposed before the channels it runs on.
                clientAdapter.Dispose();
                clientChannel.Dispose();
                serverChannel.Dispose();
            }
        }

        /// <summary>
        /// Builds a channel and its adapter, which refer to each other: the adapter takes the
        /// channel in its constructor and is then set on the channel. The assignment comes before
        /// Start, so the channel has its adapter from the moment it runs.
        /// </summary>
        private static DuplexNamedPipeChannel StartChannel(AcpMessageBroker broker, string pipeName, out NamedPipeAdapter adapter)
        {
            var channel = new DuplexNamedPipeChannel(pipeName, null, null, null);
            adapter = new NamedPipeAdapter(channel, new HandshakeProcessor(), new RemoteMessageProcessor(broker, new RemoteResourceRegistrator(broker), broker.HostName), new EndpointRepository(), broker.HostName);
            channel.NamedPipeAdapter = adapter;
            channel.Start();
            return channel;
        }
    }
}
