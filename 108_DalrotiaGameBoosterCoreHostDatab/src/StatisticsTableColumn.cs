/*
 * Numbers the statistics table's two columns, Key and Value, from zero.
 */
namespace Dalrotia.GameBooster.Core.Host.Database
{
    public enum StatisticsTableColumn
    {
        Key = 0,
        Value = 1
    }
}
