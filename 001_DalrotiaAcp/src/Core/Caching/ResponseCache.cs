/*
 * Caches successful responses for configured remote locations and drops them when a location they
 * depend on changes. CacheProxy sits in the broker's request path: GETs are answered from
 * ResponseCache or stored into it, and successful writes clear it. ResponseCache stamps each entry
 * with an expiry from its CacheSettings and records dependency pairs in an IStorage. MemoryStorage
 * keeps both in process under one lock, and NonThrowingStorage wraps any storage so its errors
 * become misses or no-ops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp.Caching.Configuration;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;

namespace Dalrotia.Acp.Caching
{
    /// <summary>Cached responses by resource location.</summary>
    public interface ICache
    {
        bool TryGet(ResourceLocation location, out Response response);

        void Add(ResourceLocation location, Response response);

        /// <summary>Drops the entries of the location and of every location that depends on it.</summary>
        void Clear(ResourceLocation location);
    }

    /// <summary>
    /// Keeps the successful responses of the configured locations until their max age ends. Each
    /// entry is recorded as dependent on its configured location and on that location's
    /// dependencies, so clearing one of those drops it.
    /// </summary>
    public class ResponseCache : ICache
    {
        private readonly IStorage storage;
        private readonly IConfiguration configuration;

        public ResponseCache(IStorage storage, IConfiguration configuration)
        {
            this.storage = storage;
            this.configuration = configuration;
        }

        public bool TryGet(ResourceLocation location, out Response response)
        {
            response = null;
            CacheEntry entry;
            // A missing entry, one without a response, or one past its expiry counts as a miss; an
            // expired entry stays in storage.
            if (!storage.TryGetValue(location, out entry) || entry?.Response == null || entry.IsExpired(DateTime.UtcNow))
            {
                return false;
            }

            // Returns a copy, so a caller changing it, as CacheProxy does with Id, leaves the
            // stored response unchanged.
            response = Response.Clone(entry.Response);
            return true;
        }

        public void Add(ResourceLocation location, Response response)
        {
            var settings = configuration.GetSettings(location);
            // Only locations with settings and only successful status codes are kept; error
            // answers are never cached.
            if (settings == null || response == null || !response.StatusCode.IsSuccess())
            {
                return;
            }

            // Expiry is fixed at store time: with max_age 3600, a response stored now expires an
            // hour later.
            storage.AddOrUpdate(location, new CacheEntry(Response.Clone(response), DateTime.UtcNow + settings.MaxAge));
            // An entry for /v2/apps/7 configured under /v2/apps with depends_on /v2/licenses is
            // recorded against both, so clearing either drops it.
            var dependencies = new List<ResourceLocation> { settings.Location };
            dependencies.AddRange(settings.DependsOn ?? Enumerable.Empty<ResourceLocation>());
            storage.AddDependentResources(location, dependencies);
        }

        public void Clear(ResourceLocation location)
        {
            var settings = configuration.GetSettings(location);
            // Clears by the configured location, so a write to /v2/apps/7 drops every entry
            // recorded under /v2/apps; an unconfigured location is used as given.
            storage.RemoveDependentEntries(settings?.Location ?? location);
        }
    }

    /// <summary>Keeps the entries in this process only.</summary>
    public class MemoryStorage : IStorage
    {
        private readonly Dictionary<ResourceLocation, CacheEntry> entries = new Dictionary<ResourceLocation, CacheEntry>();
        /// <summary>
        /// Pairs of (cached location, location it depends on); one entry can have several pairs.
        /// </summary>
        private readonly List<KeyValuePair<ResourceLocation, ResourceLocation>> dependencies = new List<KeyValuePair<ResourceLocation, ResourceLocation>>();

        public void AddDependentResources(ResourceLocation location, IEnumerable<ResourceLocation> dependentResources)
        {
            // The lock on entries also guards dependencies, so entries and pairs change together.
            lock (entries)
            {
                dependencies.AddRange(dependentResources.Select(d => new KeyValuePair<ResourceLocation, ResourceLocation>(location, d)));
            }
        }

        public void AddOrUpdate(ResourceLocation location, CacheEntry cacheEntry)
        {
            lock (entries)
            {
                entries[location] = cacheEntry;
            }
        }

        public void RemoveDependentEntries(ResourceLocation location)
        {
            lock (entries)
            {
                // ToList copies the matches first because the loop removes items from
                // dependencies.
                foreach (var dependency in dependencies.Where(d => d.Value == location).ToList())
                {
                    // Removing a location that has no entry does nothing.
                    entries.Remove(dependency.Key);
                    dependencies.Remove(dependency);
                }
            }
        }

        public bool TryGetValue(ResourceLocation location, out CacheEntry cacheEntry)
        {
            lock (entries)
            {
                return entries.TryGetValue(location, out cacheEntry);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A storage whose failures count as a cache miss and are otherwise ignored.</summary>
    public class NonThrowingStorage : IStorage
    {
        private readonly IStorage storage;

        public NonThrowingStorage(IStorage storage)
        {
            this.storage = storage;
        }

        public void AddDependentResources(ResourceLocation location, IEnumerable<ResourceLocation> dependentResources)
        {
            Try(() => storage.AddDependentResources(location, dependentResources));
        }

        public void AddOrUpdate(ResourceLocation location, CacheEntry cacheEntry)
        {
            Try(() => storage.AddOrUpdate(location, cacheEntry));
        }

        public void RemoveDependentEntries(ResourceLocation location)
        {
            Try(() => storage.RemoveDependentEntries(location));
        }

        public bool TryGetValue(ResourceLocation location, out CacheEntry cacheEntry)
        {
            try
            {
                return storage.TryGetValue(location, out cacheEntry);
            }
            catch (Exception)
            {
                // A storage failure reads as a miss, so the request is forwarded instead.
                cacheEntry = null;
                return false;
            }
        }

        public void Dispose()
        {
            Try(storage.Dispose);
        }

        private static void Try(Action action)
        {
            try
            {
                // Every exception is swallowed, so a failed write just leaves the cache without
                // that entry.
                action();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Answers a GET for a configured location of another host from the cache while its entry is
    /// fresh (unless the request says "no-cache" or "max-age=0"), else forwards it and
    /// keeps the successful answer. A successful POST, PUT or DELETE clears the location it changed.
    /// Requests for this host's own resources pass through.
    /// </summary>
    public class CacheProxy : IProxy
    {
        private readonly IConfiguration configuration;
        private readonly ICache cache;
        private readonly string hostName;

        public CacheProxy(IConfiguration configuration, ICache cache, string hostName)
        {
            this.configuration = configuration;
            this.cache = cache;
            this.hostName = hostName;
        }

        public void DispatchRequest(Request request, ResponseHandler responseHandler, Action<Request, ResponseHandler> forward)
        {
            var location = request.ResourceLocation;
            // Requests to this broker's own host, and to locations the configuration does not
            // mention, are forwarded untouched.
            if (string.Equals(location.Host, hostName, StringComparison.OrdinalIgnoreCase) || configuration.GetSettings(location) == null)
            {
                forward(request, responseHandler);
                return;
            }

            // Any non-GET is forwarded, and the cache is cleared only after a successful answer,
            // so a failed write keeps the entries.
            if (request.Verb != Method.GET)
            {
                forward(request, response =>
                {
                    if (response != null && response.StatusCode.IsSuccess())
                    {
                        cache.Clear(location);
                    }

                    responseHandler?.Invoke(response);
                });
                return;
            }

            Response cached;
            if (AcceptsCached(request) && cache.TryGet(location, out cached))
            {
                // The cached copy takes the new request's id, so the caller sees it as the answer
                // to its own request.
                cached.Id = request.Id;
                // Answered here directly; the request never reaches Route, so no pending entry is
                // made.
                responseHandler?.Invoke(cached);
                return;
            }

            forward(request, response =>
            {
                // Add checks the response itself, so error answers pass through here without being
                // stored.
                cache.Add(location, response);
                responseHandler?.Invoke(response);
            });
        }

        private static bool AcceptsCached(Request request)
        {
            var cacheControl = request.Headers?.CacheControl;
            // Refuses cached answers for "no-cache" or "max-age=0"; any other max-age still
            // accepts a fresh entry without comparing its age, and no header at all accepts.
            return cacheControl == null || (!cacheControl.NoCache && cacheControl.MaxAge != TimeSpan.Zero);
        }
    }
}
