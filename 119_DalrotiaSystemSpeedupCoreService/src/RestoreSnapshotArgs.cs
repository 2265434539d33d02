/*
 * Serializable request naming a snapshot by its id, plus an UninstallMode flag.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RestoreSnapshotArgs : DefaultArgs
    {
        public long SnapshotId { get; set; }
        public bool UninstallMode { get; set; }
    }
}
