using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Selects one subcategory inside a category; both strings name the target.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Arguments for querying a list of items from the database
    /// </summary>
    public class CleanerItemsQuerySubcategoryItemsArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the category identifier.
        /// </summary>
        public string Category;

        /// <summary>
        /// Gets or sets the sub category identifier.
        /// </summary>
        public string Subcategory;
    }
}
