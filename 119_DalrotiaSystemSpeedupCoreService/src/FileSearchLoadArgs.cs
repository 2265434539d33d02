using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing information about FileSearchLoadArgs
    /// Used by FileSearch services.
    /// </summary>
    [Serializable]
    public class FileSearchLoadArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the sessionId.
        /// </summary>
        public int SessionId { get; set; }
        /// <summary>
        /// Gets or sets the searchpaths.
        /// </summary>
        public List<string> SearchPaths { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about the fileid.
    /// Used by FileSearch services.
    /// </summary>
    [Serializable]
    public class FileSearchGetFileArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the fileid.
        /// </summary>
        public long FileId { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about FileSearchSearchArgs
    /// Used by FileSearch services.
    /// </summary>
    [Serializable]
    public class FileSearchSearchArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the sessionId.
        /// </summary>
        public int SessionId { get; set; }
        /// <summary>
        /// Gets or sets the folderpattern.
        /// </summary>
        public string FolderPattern { get; set; }
        /// <summary>
        /// Gets or sets the filepattern
        /// </summary>
        public string FilePattern { get; set; }
        /// <summary>
        /// Gets or sets the ignorecase.
        /// </summary>
        public bool IgnoreCase { get; set; }
        /// <summary>
        /// Gets or sets the wholeword.
        /// </summary>
        public bool WholeWords { get; set; }
        /// <summary>
        /// Gets or sets the allwords.
        /// </summary>
        public bool AllWords { get; set; }
        /// <summary>
        /// Gets or sets the inorder.
        /// </summary>
        public bool InOrder { get; set; }
        /// <summary>
        /// Gets or sets the filesorfolders.
        /// </summary>
        public FilesOrFolders FilesOrFolders { get; set; }
        /// <summary>
        /// Gets or sets the filetypes.
        /// </summary>
        public List<KnownFileTypes> FileTypes { get; set; }
        /// <summary>
        /// Gets or sets the order of search.
        /// </summary>
        public SearchOrder Order { get; set; }
    }
    /// <summary>
    /// Arguments containing the information about the SearchOrder.
    /// Used by FileSearch services.
    /// </summary>
    [Serializable]
    public class FileSearchOrderArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the order of search.
        /// </summary>
        public SearchOrder Order { get; set; }
    }

    /// <summary>
    /// Arguments containing the information about fileid.
    /// Used by FileSearch services.
    /// </summary>
    [Serializable]
    public class FetchItemInfosArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the fileid.
        /// </summary>
        public long FileId { get; set; }
    }
}
