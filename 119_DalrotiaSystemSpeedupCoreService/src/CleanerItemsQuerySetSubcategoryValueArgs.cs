using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments for setting a value for a whole subcategory
    /// </summary>
    [Serializable]
    public class CleanerItemsQuerySetSubcategoryValueArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the category identifier.
        /// </summary>
        public string Category;

        /// <summary>
        /// Gets or sets the subcategory identifier.
        /// </summary>
        public string Subcategory;
        /// <summary>
        /// Filter text for the items changed; empty by default rather than null.
        /// </summary>
        public string Contains = "";

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public bool Value;
    }
}
