/*
 * Serializable request pairing a boot store location with a string item key rather than a numeric
 * id.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootStoreGetItemForIdArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }
        public string ItemKey { get; set; }
    }
}
