/*
 * Identifies the columns of boot optimizer history records by name.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum BootOptimizerHistoryTableColumn
    {
        Id,
        Date,
        BootTime,
        Optimized,
        Reason
    }
}
