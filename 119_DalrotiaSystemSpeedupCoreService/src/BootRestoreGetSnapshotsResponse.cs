/*
 * Response carrying a list of boot-restore snapshots, each a BootRestoreSnapshot record.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootRestoreGetSnapshotsResponse : DefaultResponse
    {
        public List<BootRestoreSnapshot> Snapshots { get; set; }
    }
}
