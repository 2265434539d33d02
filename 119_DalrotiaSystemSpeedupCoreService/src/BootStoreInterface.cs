/*
 * Responses for boot store queries. Each names the BootStoreLocation it answers for, next to
 * either one item, a list of long item ids, or the single id found for a key.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootStoreItemResponse : DefaultResponse
    {
        public BootStoreLocation Location { get; set; }

        public BootStoreItem Item { get; set; }
    }

    [System.Serializable]
    public class BootStoreGetItemsResponse : DefaultResponse
    {
        public BootStoreLocation Location { get; set; }
        public List<long> ItemIds { get; set; }
    }

    [System.Serializable]
    public class BootStoreGetItemIdForKeyResponse : DefaultResponse
    {
        public BootStoreLocation Location { get; set; }
        public long ItemId { get; set; }
    }
}
