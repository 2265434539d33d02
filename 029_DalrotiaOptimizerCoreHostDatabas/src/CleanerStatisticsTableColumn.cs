/*
 * Key/value columns for cleaner statistics; Key is the primary key, so each key holds one Value.
 */
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public enum CleanerStatisticsTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Key,
        Value,
    };
}
