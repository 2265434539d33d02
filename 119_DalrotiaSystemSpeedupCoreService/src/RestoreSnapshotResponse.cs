using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Contains the current snapshotId after the restore process
    /// </summary>
    [Serializable]
    public class RestoreSnapshotResponse : DefaultResponse
    {
        public int SnapshotId { get; set; }
    }
}
