/*
 * Serializable request that names only the boot store location to act on.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootStoreGetClearItemsArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }
    }
}
