/*
 * Sets a boolean value on a subcategory's items.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsQuerySetSubcategoryValueArgs : DefaultArgs
    {
        public string Category;
        public string Subcategory;
        public bool Value;
        /// <summary>
        /// Contains defaults to an empty string, not null.
        /// </summary>
        public string Contains = "";
    }
}
