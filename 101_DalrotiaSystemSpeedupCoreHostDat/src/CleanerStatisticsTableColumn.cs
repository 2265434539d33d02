/*
 * Key/Value column pair, matching the column names that DbAccessHelper reads and writes.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum CleanerStatisticsTableColumn
    {
        Key,
        Value
    }
}
