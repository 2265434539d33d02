using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments for deleting a set of items (using a list of ids)
    /// </summary>
    [Serializable]
    public class CleanerItemsDeleteSubcategoryItemsArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public List<long> Ids;
        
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
