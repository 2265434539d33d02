/*
 * Serializable request pairing a session id with one DiskExplorerFolder value.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DiskExplorerFolderInfoArgs : DefaultArgs
    {
        public int SessionId { get; set; }
        public DiskExplorerFolder Folder { get; set; }
    }
}
