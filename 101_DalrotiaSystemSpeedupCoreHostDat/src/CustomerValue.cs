/*
 * Keys for accumulated customer-benefit totals, plus the Key/Value columns of the table that holds
 * them.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum CustomerValue
    {
        BootTimeSaved,
        PrivacyIssuesFixed,
        StorageCleaned,
        AutoScanLifeTimeSaved,
        LifeTimeSaved,
    }

    public enum CustomerValueTableColumn
    {
        Key,
        Value
    }
}
