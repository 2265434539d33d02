/*
 * Describes one snapshot by id, creation time, restorable flag, user name and origin, and is
 * itself a DefaultArgs message.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RestoreSnapshot : DefaultArgs
    {
        public long SnapshotId { get; set; }
        public DateTime CreationTime { get; set; }
        public bool Restorable { get; set; }

        public string UserName { get; set; }
        public ChangeOrigin Origin { get; set; }
    }
}
