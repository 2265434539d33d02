/*
 * Looks an item up by a string key within a location, rather than by its numeric Id.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootStoreGetItemForIdArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }

        public string ItemKey { get; set; }
    }
}
