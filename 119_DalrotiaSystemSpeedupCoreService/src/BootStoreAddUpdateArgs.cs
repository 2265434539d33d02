using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments for ADD Item function of the boot store
    /// </summary>
    [Serializable]
    public class BootStoreAddUpdateArgs : DefaultArgs
    {
        /// <summary>
        /// Boot store the item is added to or updated in.
        /// </summary>
        public BootStoreLocation Location { get; set; }
        /// <summary>
        /// Whole item sent; Id or Key identifies it in the store.
        /// </summary>
        public BootStoreItem Item { get; set; }
    }
}
