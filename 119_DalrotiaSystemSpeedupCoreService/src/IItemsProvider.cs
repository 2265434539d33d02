/*
 * Generic paging source that returns an item count and a range of T that begins at startIndex and
 * is sized by count.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IItemsProvider<T>
    {
        int FetchCount(CleanerItemsQuerySubcategoryItemsCountArgs args);

        IList<T> FetchRange(int startIndex, int count, CleanerItemsQuerySubcategoryRangeArgs args);
    }
}
