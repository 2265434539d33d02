/*
 * Arguments naming one snapshot by its long id, the same type BootRestoreSnapshot.Id uses.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootRestoreSnapshotArgs : DefaultArgs
    {
        public long SnapshotId { get; set; }
    }
}
