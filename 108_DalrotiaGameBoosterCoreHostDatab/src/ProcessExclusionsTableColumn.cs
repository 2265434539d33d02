/*
 * Numbers the process exclusions table's four columns from zero.
 */
namespace Dalrotia.GameBooster.Core.Host.Database
{
    public enum ProcessExclusionsTableColumn
    {
        Id = 0,
        ProcessName = 1,
        CommandLine = 2,
        IsHidden = 3
    }
}
