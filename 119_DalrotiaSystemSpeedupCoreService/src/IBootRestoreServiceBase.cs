/*
 * Declares the boot-restore contract: the base lists snapshots and restores one, and the host
 * interface adds items, creates snapshots and reads a snapshot's details.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootRestoreServiceBase
    {
        DefaultResponse Restore(BootRestoreSnapshotArgs args);
        BootRestoreGetSnapshotsResponse GetSnapshots();
    }

    public interface IBootRestoreServiceHost : IBootRestoreServiceBase
    {
        DefaultResponse AddItem(BootRestoreAddArgs args);
        BootRestoreNewSnapshotResponse NewSnapshot(BootRestoreNewSnapshotArgs args);
        BootRestoreGetSnapshotDetailsResponse GetSnapShotDetails(BootRestoreSnapshotArgs args);
    }
}
