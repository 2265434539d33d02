/*
 * Names an item by its long Id inside a given location, for a get or delete request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootStoreGetDeleteArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }

        public long ItemId { get; set; }
    }
}
