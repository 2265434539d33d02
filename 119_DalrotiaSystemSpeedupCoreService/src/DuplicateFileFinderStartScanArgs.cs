using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing the informations about DuplicateFileFinder StartScanArgs.
    /// Used by DuplicateFileFinder Service.
    /// </summary>
    [Serializable]
    public class DuplicateFileFinderStartScanArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the sessionid.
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
        /// <summary>
        /// Gets or sets whether to include small files or not.
        /// </summary>
        public bool IgnoreSmallFiles { get; set; }
    }

    /// <summary>
    /// Arguments containing the informations about DuplicateFileFinder StartCleanArgs.
    /// Used by DuplicateFileFinder Service.
    /// </summary>
    [Serializable]
    public class DuplicateFileFinderStartCleanArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the sessionId.
        /// </summary>
        public int SessionId { get; set; }
        /// <summary>
        /// Gets or sets the selectedfileids.
        /// </summary>
        public List<long> SelectedFileIds { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about fileid.
    /// Used by DuplicateFileFinder Service.
    /// </summary>
    [Serializable]
    public class FetchDuplicateItemInfosArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the fileid.
        /// </summary>
        public long FileId { get; set; }
    }
}
