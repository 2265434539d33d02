using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing the informations about LargeFileFinder StartScanArgs.
    /// Used by LargeFileFinder services.
    /// </summary>
    [Serializable]
    public class LargeFileFinderStartScanArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the sessionId.
        /// </summary>
        public int SessionId { get; set; }
        /// <summary>
        /// Gets or sets the searchspaths.
        /// </summary>
        public List<string> SearchPaths { get; set; }
        /// <summary>
        /// Gets or sets the filetypes.
        /// </summary>
        public List<KnownFileTypes> FileTypes { get; set; }
    }

    /// <summary>
    /// Arguments containing the informaitons about LargeFileFinder StartCleanArgs.
    /// Used by LargeFileFinder services.
    /// </summary>
    [Serializable]
    public class LargeFileFinderStartCleanArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the selectedfileids.
        /// </summary>
        public List<long> SelectedFileIds { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about fileid.
    /// Used by LargeFileFinder services.
    /// </summary>
    [Serializable]
    public class FetchLargeItemInfosArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the fileid.
        /// </summary>
        public long FileId { get; set; }
    }
}
