/*
 * Argument object for a new boot-restore snapshot, carrying only an integer session id.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootRestoreNewSnapshotArgs : DefaultArgs
    {
        public int SessionId { get; set; }
    }
}
