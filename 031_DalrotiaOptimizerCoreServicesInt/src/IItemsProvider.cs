/*
 * Supplies items of T for paging: first a total count, then a range beginning at a start index.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IItemsProvider<T>
    {
        int FetchCount(CleanerItemsQuerySubcategoryItemsCountArgs args);

        IList<T> FetchRange(int startIndex, int count, CleanerItemsQuerySubcategoryRangeArgs args);
    }
}
