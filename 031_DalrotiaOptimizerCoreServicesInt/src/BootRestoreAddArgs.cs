/*
 * Pairs a boot store item with the long id of the snapshot it is added to. BootRestoreSnapshot
 * describes one snapshot: its id, creation time, owner and restorable flag.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootRestoreAddArgs : DefaultArgs
    {
        public long SnapshotId { get; set; }

        public BootStoreItem Item { get; set; }
    }

    [Serializable]
    public class BootRestoreSnapshot : DefaultArgs
    {
        public long Id { get; set; }

        public DateTime CreationTime { get; set; }

        public bool Restorable { get; set; }

        public string UserName { get; set; }
    }
}
