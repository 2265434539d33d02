/*
 * Serializable request pairing a boot store location with the numeric id of one item.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootStoreGetDeleteArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }
        public long ItemId { get; set; }
    }
}
