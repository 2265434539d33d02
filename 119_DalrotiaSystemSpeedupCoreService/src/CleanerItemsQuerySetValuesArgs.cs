using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments for setting values for all items
    /// </summary>
    [Serializable]
    public class CleanerItemsQuerySetValuesArgs : DefaultArgs
    {
        /// <summary>
        /// Checked value applied to every item.
        /// </summary>
        public bool Value;
        /// <summary>
        /// When set, expert categories are changed as well.
        /// </summary>
        public bool IncludeExpertCategories;
    }
}
