/*
 * Declares an unchecked-items table that reuses the base schema holding only EntryKey.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public class CleanerDatabaseItemsUncheckedTable : CleanerItemUncheckedTableBase
    {
        public CleanerDatabaseItemsUncheckedTable()
        {
            // GetName returns this, while the index name comes from this type's name.
            Name = "CleanerDatabaseItemsUnchecked";
        }
    }
}
