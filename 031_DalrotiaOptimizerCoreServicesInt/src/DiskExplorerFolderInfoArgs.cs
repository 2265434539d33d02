/*
 * Carries a session number and the DiskExplorerFolder whose information is requested.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DiskExplorerFolderInfoArgs : DefaultArgs
    {
        public int SessionId { get; set; }

        public DiskExplorerFolder Folder { get; set; }
    }
}
