using System;
using Dalrotia.Acp.Messages;

namespace Dalrotia.Acp.Caching.LiteDb
{
    /// <summary>A cached response as LiteDB stores it: the location text as id and the response as ACP JSON.</summary>
    public class PersistentCacheEntry
    {
        public PersistentCacheEntry()
        {
        }

        public PersistentCacheEntry(ResourceLocation location, CacheEntry cacheEntry)
        {
            Id = location.ToString();
            Response = AcpMessageSerializer.Instance.SerializeToJson(cacheEntry.Response);
            Expires = cacheEntry.Expires;
        }

        public string Id { get; set; }

        public string Response { get; set; }

        public DateTime Expires { get; set; }

        /// <summary>False when the stored JSON is no longer an ACP response.</summary>
        public bool ToCacheEntry(out CacheEntry cacheEntry)
        {
            var message = AcpMessageSerializer.Instance.DeserializeFromJson(Response);
            cacheEntry = message != null && message.IsResponse() ? new CacheEntry(new Response(message), Expires) : null;
            return cacheEntry != null;
        }
    }

    /// <summary>"Location" is cleared from the cache when "DependentLocation" changes.</summary>
    public class PersistentDependency
    {
        public int Id { get; set; }

        public string Location { get; set; }

        public string DependentLocation { get; set; }
    }
}
