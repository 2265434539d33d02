/*
 * Checks the ACP caching layers end to end through a broker named launcher: a configured response
 * cache in front of a backend, a LiteDB-backed smart cache, and the translation of request
 * parameters into SQL fragments. Each cache test puts a provider for backend /v2/items behind the
 * broker with Serve and sends requests with Get or DispatchRequest. It then tells cache hits from
 * backend hits by the repository's read count. The cache tests create a temporary config or
 * database file and remove it in their finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Dalrotia.Acp.Caching;
using Dalrotia.Acp.Caching.Configuration;
using Dalrotia.Acp.Caching.LiteDb;
using Dalrotia.Acp.Caching.SmartCache;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Xunit;

namespace Dalrotia.Acp.Tests
{
    /// <summary>
    /// Repository that counts its ReadAll calls, so a test can see whether a GET reached the
    /// backend or was answered from a cache.
    /// </summary>
    internal class CountingItems : ItemsRepository
    {
        public int Reads;

        public override System.Collections.Generic.List<Resource<Item>> ReadAll(string filter)
        {
            Reads++;
            return base.ReadAll(filter);
        }
    }

    public class CachingTests
    {
        /// <summary>
        /// Registers a provider for the host and path, whose HandleMessage serves the broker, and
        /// returns its repository so the caller can count reads.
        /// </summary>
        private static CountingItems Serve(AcpMessageBroker broker, string host, string path)
        {
            var repository = new CountingItems();
            var location = new ResourceLocation(host, path);
            broker.RegisterResource(location, new ResourceProvider<Item>(repository, location, broker).HandleMessage);
            return repository;
        }

        private static CollectionResponse<Item> Get(IAcpMessageBroker broker, string host, string path)
        {
            // Stays null unless the broker invokes the callback before DispatchRequest returns;
            // the tests use the result at once, so they rely on that.
            CollectionResponse<Item> result = null;
            broker.DispatchRequest<Item>(Request.Create("GET", host, path), r => result = r);
            return result;
        }

        [Fact]
        public void CacheProxyServesConfiguredGetFromCacheUntilAChangeClearsIt()
        {
            var config = Path.GetTempFileName();
            // Only backend /v2/items is listed as cacheable, with max_age 600.
            File.WriteAllText(config, "{\"resources\":[{\"host\":\"backend\",\"path\":\"/v2/items\",\"max_age\":600}]}");
            try
            {
                var configuration = new FileBasedConfigurationProvider(config);
                var cache = new ResponseCache(new NonThrowingStorage(new MemoryStorage()), configuration);
                var broker = new AcpMessageBroker("launcher", new CacheProxy(configuration, cache, "launcher"));
                var backend = Serve(broker, "backend", "/v2/items");

                // The first GET reads the backend and fills the cache; the second must leave Reads
                // at 1 while still returning the repository's two items, x and y.
                Get(broker, "backend", "/v2/items");
                var cached = Get(broker, "backend", "/v2/items");
                Assert.Equal(1, backend.Reads);
                Assert.Equal(new[] { "x", "y" }, cached.Payload.Data.Select(d => d.Attributes.Name));

                Response created = null;
                // A POST to the same path must be answered Created and must also drop the cached
                // list: the next GET returns three items and costs a second backend read.
                broker.DispatchRequest(Request.Create("POST", "backend", "/v2/items", new Resource<Item> { Attributes = new Item { Name = "z" } }), r => created = r);
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                Assert.Equal(3, Get(broker, "backend", "/v2/items").Payload.Data.Count);
                Assert.Equal(2, backend.Reads);
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void SmartCacheAnswersSingleResourceFromLoadedCollection()
        {
            // A unique file name per run, so runs never share a database.
            var file = Path.Combine(Path.GetTempPath(), "acp-smart-" + Guid.NewGuid() + ".litedb");
            try
            {
                // The using block closes the database before the finally block deletes its file.
                using (var data = new CacheDataAccess(file))
                {
                    var factory = new SmartCacheFactory(data);
                    factory.Register(new DataBaseMapper<Item>(), new ResourceLocation("backend", "/v2/items"), "items-cache");
                    var broker = new AcpMessageBroker("launcher", new SmartCacheProxy(new TransparentProxy(), factory));
                    var backend = Serve(broker, "backend", "/v2/items");

                    // Loading the whole collection lets the smart cache answer /v2/items/2 by
                    // itself, as the read count still at 1 shows.
                    Get(broker, "backend", "/v2/items");
                    Response single = null;
                    broker.DispatchRequest(Request.Create("GET", "backend", "/v2/items/2"), r => single = r);
                    Assert.Equal("y", Response<Item>.ConvertFrom(single).Payload.Data.Attributes.Name);
                    Assert.Equal(1, backend.Reads);

                    // After the cache registered for this location is cleared, the collection GET
                    // goes to the backend again.
                    factory.GetByPath("backend", "/v2/items").Clear();
                    Get(broker, "backend", "/v2/items");
                    Assert.Equal(2, backend.Reads);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FilterBecomesNumericSqlPredicateAndLimit()
        {
            var translators = new[] { new AcpToSqlParameterTranslator("event_id", "EventsId", AcpToSqlParameterTranslator.SqlDataType.Number) };
            // The event_id filter maps to column EventsId and is compared as a number, and only
            // the > 41 term may appear in the predicate. The assertion requires the second
            // event_id term, with value 1;DROP, to leave no trace. Page size 100 with page number
            // 2 must give a limit of 100 with offset 100, which skips the first page's 100 rows.
            var sql = new AcpRequestParameterToSqlTranslator(AcpRequestParameterParser.Parse("page[size]=100&page[number]=2&filter[event_id]>41&filter[event_id]!=1;DROP"), translators);
            Assert.Equal("EventsId > 41", sql.WherePredicate);
            Assert.Equal("100 OFFSET 100", sql.LimitPredicate);
        }
    }
}
