using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments to set if a item is selected
    /// </summary>
    [Serializable]
    public class CleanerItemsQuerySetValueArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public long Id;
        /// <summary>
        /// New checked state for the item with this Id.
        /// </summary>
        public bool Value;
    }
}
