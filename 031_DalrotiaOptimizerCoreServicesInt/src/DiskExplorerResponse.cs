using System;
using System.IO;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Represents the result of a call to DiskExplorerFolderInfo
    /// </summary>
    [Serializable]
    public class DiskExplorerFolderInfoResponse : DefaultResponse
    {
        public string Path { get; set; }
        /// <summary>
        /// Icon as raw bytes, so it can cross the service boundary without a UI image type.
        /// </summary>
        public byte[] Icon { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Returned with the folder information so the reply can be matched to its folder.
        /// </summary>
        public DiskExplorerFolder Folder { get; set; }
    }

    /// <summary>
    /// Represents the result of a call to Folder size calculation
    /// </summary>
    [Serializable]
    public class DiskExplorerFolderSizeResponse : DefaultResponse
    {
        /// <summary>
        /// Total size of the folder in bytes.
        /// </summary>
        public long Size { get; set; }
        public DiskExplorerFolder Folder { get; set; }
    }
}
