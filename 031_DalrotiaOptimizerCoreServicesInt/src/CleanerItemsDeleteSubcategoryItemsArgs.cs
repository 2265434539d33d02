/*
 * Lists the long item ids to delete within one category and subcategory. The list is a public
 * field, so it can be null.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsDeleteSubcategoryItemsArgs : DefaultArgs
    {
        public string Category;

        public string Subcategory;

        public List<long> Ids;
    }
}
