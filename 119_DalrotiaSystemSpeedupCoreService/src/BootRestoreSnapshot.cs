/*
 * Snapshot record whose long Id matches the long ids used by the other snapshot request and
 * response types.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class BootRestoreSnapshot : DefaultArgs
    {
        public long Id { get; set; }
        public DateTime CreationTime { get; set; }
        public bool Restorable { get; set; }
        public string UserName { get; set; }
    }
}
