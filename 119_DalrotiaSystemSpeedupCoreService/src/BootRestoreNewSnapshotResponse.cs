/*
 * Response carrying a single 64-bit Id for the new snapshot.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootRestoreNewSnapshotResponse : DefaultResponse
    {
        public long Id { get; set; }
    }
}
