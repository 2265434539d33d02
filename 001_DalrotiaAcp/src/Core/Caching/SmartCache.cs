using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text.RegularExpressions;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Caching.SmartCache
{
    /// <summary>
    /// Tells the smart cache which stored entries answer a filtered GET; null means the filter
    /// cannot be answered from the entries. The base answers only the unfiltered collection.
    /// </summary>
    public class DataBaseMapper<T>
    {
        public virtual Expression<Func<SmartCacheEntry<T>, bool>> GetAll(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return entry => true;
            }

            return null;
        }
    }

    /// <summary>The smart cache of one backend collection.</summary>
    public interface ISmartCache
    {
        ResourceLocation ResourceLocation { get; }

        /// <summary>True with the answer when the request can be answered from the stored resources.</summary>
        bool TryAnswer(Request request, out Response response);

        /// <summary>Stores what a successful GET returned; a successful change empties the cache.</summary>
        void Store(Request request, Response response);

        void Clear();
    }

    public interface ISmartCacheFactory
    {
        /// <summary>The cache registered for exactly this host and path, or null.</summary>
        ISmartCache GetByPath(string host, string path);

        /// <summary>The cache whose location the given location lies under, or null.</summary>
        ISmartCache Find(ResourceLocation location);
    }

    /// <summary>The smart caches by location, all kept in one cache database (one collection per data type).</summary>
    public class SmartCacheFactory : ISmartCacheFactory
    {
        private readonly ICacheDataAccess cacheDataAccess;
        private readonly List<ISmartCache> caches = new List<ISmartCache>();

        public SmartCacheFactory(ICacheDataAccess cacheDataAccess)
        {
            this.cacheDataAccess = cacheDataAccess;
        }

        public void Register<T>(DataBaseMapper<T> mapper, ResourceLocation resourceLocation, string dataType)
        {
            lock (caches)
            {
                caches.Add(new SmartCache<T>(cacheDataAccess, mapper, resourceLocation, dataType));
            }
        }

        public ISmartCache GetByPath(string host, string path)
        {
            lock (caches)
            {
                return caches.FirstOrDefault(c => string.Equals(c.ResourceLocation.Host, host, StringComparison.OrdinalIgnoreCase)
                                                  && string.Equals(c.ResourceLocation.Path, path, StringComparison.OrdinalIgnoreCase));
            }
        }

        public ISmartCache Find(ResourceLocation location)
        {
            lock (caches)
            {
                return caches.Where(c => c.ResourceLocation.CheckMatch(location)).OrderByDescending(c => c.ResourceLocation.BasePath.Length).FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// Keeps the resources of one collection by id and the locations already loaded: a GET of a
    /// loaded location (or of a stored id, or a filter the mapper can answer once the whole
    /// collection is loaded) is answered from the database.
    /// </summary>
    public class SmartCache<T> : ISmartCache
    {
        private readonly ICacheDataAccess data;
        private readonly DataBaseMapper<T> mapper;
        private readonly string entries;
        private readonly string locations;

        public SmartCache(ICacheDataAccess data, DataBaseMapper<T> mapper, ResourceLocation resourceLocation, string dataType)
        {
            this.data = data;
            this.mapper = mapper ?? new DataBaseMapper<T>();
            ResourceLocation = resourceLocation;
            entries = Regex.Replace(dataType, "[^A-Za-z0-9_]", "_");
            locations = entries + "_locations";
        }

        public ResourceLocation ResourceLocation { get; private set; }

        public bool TryAnswer(Request request, out Response response)
        {
            response = null;
            if (request.Verb != Method.GET)
            {
                return false;
            }

            lock (this)
            {
                var location = request.ResourceLocation;
                var id = GetId(location);
                var collectionLoaded = IsLoaded(new ResourceLocation(ResourceLocation.Host, ResourceLocation.BasePath));
                if (id != null)
                {
                    var entry = collectionLoaded || IsLoaded(location) ? AllEntries().FirstOrDefault(e => e.Id == id) : null;
                    response = entry == null ? null : Response.Create(request.Id, HttpStatusCode.OK, entry.Resource);
                    return response != null;
                }

                var predicate = mapper.GetAll(location.Query);
                if (predicate == null || !(collectionLoaded || IsLoaded(location)))
                {
                    return false;
                }

                response = Response.CreateCollection(request.Id, HttpStatusCode.OK, AllEntries().Where(predicate.Compile()).Select(e => e.Resource));
                return true;
            }
        }

        public void Store(Request request, Response response)
        {
            if (response == null || !response.StatusCode.IsSuccess())
            {
                return;
            }

            lock (this)
            {
                if (request.Verb != Method.GET)
                {
                    Clear();
                    return;
                }

                var location = request.ResourceLocation;
                if (GetId(location) != null)
                {
                    var resource = Response<T>.ConvertFrom(response).Payload?.Data;
                    if (resource?.Id != null)
                    {
                        data.Create(entries, new SmartCacheEntry<T> { Id = resource.Id, Resource = resource });
                    }

                    return;
                }

                var resources = CollectionResponse<T>.ConvertFrom(response).Payload?.Data ?? new List<Resource<T>>();
                data.CreateList(entries, resources.Where(r => r?.Id != null).Select(r => new SmartCacheEntry<T> { Id = r.Id, Resource = r }).ToList());
                data.Create(locations, new SmartCacheResourceLocation { Id = location.ToString(), ResourceLocation = location });
            }
        }

        public void Clear()
        {
            lock (this)
            {
                data.DeleteAll(entries);
                data.DeleteAll(locations);
            }
        }

        private bool IsLoaded(ResourceLocation location)
        {
            return data.Get(locations, location.ToString()) != null;
        }

        private List<SmartCacheEntry<T>> AllEntries()
        {
            return data.GetAll<T>(entries, entry => true) ?? new List<SmartCacheEntry<T>>();
        }

        /// <summary>The id below the cached collection ("/v2/apps/7" gives "7"), null for the collection itself.</summary>
        private string GetId(ResourceLocation location)
        {
            var basePath = ResourceLocation.BasePath.TrimEnd('/');
            var path = location.BasePath ?? string.Empty;
            return path.Length > basePath.Length + 1 && path.StartsWith(basePath + "/", StringComparison.OrdinalIgnoreCase)
                ? Uri.UnescapeDataString(path.Substring(basePath.Length + 1).TrimEnd('/'))
                : null;
        }
    }

    /// <summary>
    /// Answers a GET from the smart cache of its location when it can; everything else goes on to
    /// the next proxy, and the answers to requests of a smart-cached location are stored on the way back.
    /// </summary>
    public class SmartCacheProxy : IProxy
    {
        private readonly IProxy proxy;
        private readonly ISmartCacheFactory smartCacheFactory;

        public SmartCacheProxy(IProxy proxy, ISmartCacheFactory smartCacheFactory)
        {
            this.proxy = proxy ?? new TransparentProxy();
            this.smartCacheFactory = smartCacheFactory;
        }

        public void DispatchRequest(Request request, ResponseHandler responseHandler, Action<Request, ResponseHandler> forward)
        {
            var cache = smartCacheFactory.Find(request.ResourceLocation);
            if (cache == null)
            {
                proxy.DispatchRequest(request, responseHandler, forward);
                return;
            }

            // A failing cache database counts as a miss.
            Response cached = null;
            bool hit;
            try
            {
                hit = cache.TryAnswer(request, out cached);
            }
            catch (Exception)
            {
                hit = false;
            }

            if (hit)
            {
                responseHandler?.Invoke(cached);
                return;
            }

            proxy.DispatchRequest(request, response =>
            {
                try
                {
                    cache.Store(request, response);
                }
                catch (Exception)
                {
                }

                responseHandler?.Invoke(response);
            }, forward);
        }
    }
}
