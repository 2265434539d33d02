/*
 * Column identifiers for boot restore items; each row carries a SnapshotId alongside target
 * details, system entry data and previous and new states.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum BootRestoreItemsTableColumn
    {
        Id,
        SnapshotId,
        Kind,
        TargetFile,
        TargetIcon,
        TargetArgs,
        UserName,
        NewState,
        PreviousState,
        SystemEntry,
        SystemPath,
        SystemRestore,
        SystemAttributes,
        Title,
        InitiallyValid
    }
}
