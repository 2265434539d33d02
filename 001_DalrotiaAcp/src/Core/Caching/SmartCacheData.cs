using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Caching
{
    /// <summary>A cached response and the time it stops being valid.</summary>
    public class CacheEntry
    {
        public CacheEntry()
        {
        }

        public CacheEntry(Response response, DateTime expires)
        {
            Response = response;
            Expires = expires;
        }

        public Response Response { get; set; }

        public DateTime Expires { get; set; }

        public bool IsExpired(DateTime now)
        {
            return now >= Expires;
        }
    }

    /// <summary>Where cached responses are kept: by location, with the locations whose change invalidates them.</summary>
    public interface IStorage : IDisposable
    {
        void AddDependentResources(ResourceLocation location, IEnumerable<ResourceLocation> dependentResources);

        void AddOrUpdate(ResourceLocation location, CacheEntry cacheEntry);

        void RemoveDependentEntries(ResourceLocation location);

        bool TryGetValue(ResourceLocation location, out CacheEntry cacheEntry);
    }
}

namespace Dalrotia.Acp.Caching.SmartCache
{
    /// <summary>One cached resource of a smart-cache collection, stored under the resource id.</summary>
    public class SmartCacheEntry<T>
    {
        public string Id { get; set; }

        public Resource<T> Resource { get; set; }
    }

    /// <summary>A resource location that the smart cache has already loaded, stored under its text form.</summary>
    public class SmartCacheResourceLocation
    {
        public string Id { get; set; }

        public ResourceLocation ResourceLocation { get; set; }
    }

    /// <summary>The smart cache's database: one collection per data type.</summary>
    public interface ICacheDataAccess : IDisposable
    {
        SmartCacheResourceLocation Get(string dataType, string id);

        SmartCacheEntry<T> Get<T>(string dataType, Expression<Func<SmartCacheEntry<T>, bool>> predicate);

        List<SmartCacheEntry<T>> GetAll<T>(string dataType, Expression<Func<SmartCacheEntry<T>, bool>> predicate);

        void DeleteAll(string dataType, ResourceLocation resourceLocation);

        bool Create<T>(string dataType, SmartCacheEntry<T> data);

        bool Create(string dataType, SmartCacheResourceLocation data);

        int CreateList<T>(string dataType, IEnumerable<SmartCacheEntry<T>> data);

        bool Update<T>(string dataType, SmartCacheEntry<T> data);

        bool Delete(string dataType, string id);

        void DeleteAll(string collectionName);

        bool Exist<T>(string dataType, string id);
    }
}
