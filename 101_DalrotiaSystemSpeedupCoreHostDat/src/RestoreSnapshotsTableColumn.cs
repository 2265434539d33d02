/*
 * Column identifiers for restore snapshots; Module copies the first four from
 * BootRestoreSnapshots.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum RestoreSnapshotsTableColumn
    {
        Id,
        CreationTime,
        Restorable,
        UserName,
        RestoreType,
        Origin,
    }
}
