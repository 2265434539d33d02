using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing the information about EmptyFileFinder StartScanArgs.
    /// Used by EmptyFileFinder services. 
    /// </summary>
    [Serializable]
    public class EmptyFileFinderStartScanArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the session Id.
        /// </summary>
        public int SessionId { get; set; }
        /// <summary>
        /// Gets or sets the searchPaths.
        /// </summary>
        public List<string> SearchPaths { get; set; }
        /// <summary>
        /// Gets or sets the fileTypes.
        /// </summary>
        public List<KnownFileTypes> FileTypes { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about EmptyFileFinder StartCleanArgs
    /// Used by EmptyFileFinder services.
    /// </summary>
    [Serializable]
    public class EmptyFileFinderStartCleanArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the selectedfileids.
        /// </summary>
        public List<long> SelectedFileIds { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about fileId.
    /// Used by EmptyFileFinder services.
    /// </summary>
    [Serializable]
    public class FetchEmptyItemInfosArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the fileid.
        /// </summary>
        public long FileId { get; set; }
    }
}
