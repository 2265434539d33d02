/*
 * Names the snapshot to restore by its long id, matching BootRestoreSnapshot.Id.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootRestoreSnapshotArgs : DefaultArgs
    {
        public long SnapshotId { get; set; }
    }
}
