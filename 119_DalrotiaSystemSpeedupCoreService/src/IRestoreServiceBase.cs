/*
 * Restore contract: restore a snapshot and list snapshots; the host adds two AddItem overloads,
 * for boot and for registry entries, a registry confirmation, and creation of a new snapshot.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IRestoreServiceBase
    {
        DefaultResponse Restore(RestoreSnapshotArgs args);

        RestoreGetSnapshotsResponse GetSnapshots(RestoreGetSnapshotsArgs args);
    }

    public interface IRestoreServiceHost : IRestoreServiceBase
    {
        DefaultResponse AddItem(BootRestoreAddArgs args);

        DefaultResponse AddItem(RegistryRestoreAddArgs args);

        DefaultResponse ConfirmItem(RegistryRestoreConfirmArgs args);

        RestoreSnapshotResponse NewSnapshot(RestoreNewSnapshotArgs args);
    }
}
