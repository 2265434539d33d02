using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing the information about LargeFolderFinderStartScanArgs.
    /// Used by LargeFolderFinder Services.
    /// </summary>
    [Serializable]
    public class LargeFolderFinderStartScanArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the sessionId.
        /// </summary>
        public int SessionId { get; set; }
        /// <summary>
        /// Gets or sets the searchpaths.
        /// </summary>
        public List<string> SearchPaths { get; set; }
        /// <summary>
        /// Gets or sets the filetypes.
        /// </summary>
        public List<KnownFileTypes> FileTypes { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about the RootDriveToFetch.
    /// Used by LargeFolderFinder Services.
    /// </summary>
    [Serializable]
    public class LargeFolderFinderSelectedRootDriveArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the rootdrive.
        /// </summary>
        public int RootDriveToFetch { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about Item.
    /// Used by LargeFolderFinder Services.
    /// </summary>
    [Serializable]
    public class LargeFolderFinderGetItemInfoArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the itemid.
        /// </summary>
        public long ItemIdWithDriveId { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about an item that need to be compressed.
    /// Used by LargeFolderFinder Services.
    /// </summary>
    [Serializable]
    public class LargeFolderFinderItemCompressionArgs : LargeFolderFinderGetItemInfoArgs
    {
        /// <summary>
        /// Gets or sets the compressitem.
        /// </summary>
        public bool CompressItem { get; set; }
        /// <summary>
        /// Gets or sets the recursive.
        /// </summary>
        public bool Recursive { get; set; }
    }
}
