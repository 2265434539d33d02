/*
 * Declares an unchecked-items table that reuses the base schema, index and version.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public class CleanerFileItemsUncheckedTable : CleanerItemUncheckedTableBase
    {
        public CleanerFileItemsUncheckedTable()
        {
            // GetName returns this value; the base Name field starts as an empty string.
            Name = "CleanerFileItemsUnchecked";
        }
    }
}
