/*
 * Declares an unchecked-items table with the base EntryKey-only layout and version.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public class CleanerRegistryItemsUncheckedTable : CleanerItemUncheckedTableBase
    {
        public CleanerRegistryItemsUncheckedTable()
        {
            // GetName returns this; the index name becomes this type's name plus "Index".
            Name = "CleanerRegistryItemsUnchecked";
        }
    }
}
