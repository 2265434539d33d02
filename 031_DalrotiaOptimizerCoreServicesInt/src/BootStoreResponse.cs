/*
 * Serializable replies for boot store calls, each tagged with the BootStoreLocation it concerns: a
 * single item, the list of item ids, or the id found for a key. The constructors only run the
 * DefaultResponse one, so Response starts as Ok and the reference members start null.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Services.Interface;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootStoreItemResponse : DefaultResponse
    {
        public BootStoreLocation Location { get; set; }
        public BootStoreItem Item { get; set; }
        public BootStoreItemResponse() : base() { }
    }

    [Serializable]
    public class BootStoreGetItemsResponse : DefaultResponse
    {
        public BootStoreLocation Location { get; set; }
        public List<Int64> ItemIds { get; set; }
        
        public BootStoreGetItemsResponse() : base() { }
    }

    [Serializable]
    public class BootStoreGetItemIdForKeyResponse : DefaultResponse
    {
        public BootStoreLocation Location { get; set; }
        public Int64 ItemId { get; set; }
        public BootStoreGetItemIdForKeyResponse() : base() { }
    }
}
