/*
 * Response carrying the boot items of one snapshot, each with an original and an optimized state.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootRestoreGetSnapshotDetailsResponse : DefaultResponse
    {
        public List<BootStoreSimpleItem> Items { get; set; }
    }
}
