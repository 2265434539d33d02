/*
 * Responses and records for a file search. Load progress lists each drive root with its item
 * count, while ordering and scan progress return file ids. A single SearchFile carries name, size,
 * modified date, path and attributes for one id. Cleaning reports the freed size against the total
 * available, and item info wraps a BasicInfo from the virtual file system library.
 */
using System;
using System.Collections.Generic;

using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class FileSearchLoadProgressResponse : DefaultResponse
    {
        public double Progress { get; set; }
        public List<LoadedDrive> LoadedDrives { get; set; }
    }

    [System.Serializable]
    public class FileSearchOrderResponse : DefaultResponse
    {
        public List<long> FileIds { get; set; }
    }

    [System.Serializable]
    public class FileSearchScanProgressResponse : DefaultResponse
    {
        public double Progress { get; set; }
        public List<long> FileIds { get; set; }
    }

    [System.Serializable]
    public class FileSearchGetFileResponse : DefaultResponse
    {
        public SearchFile File { get; set; }
    }

    [System.Serializable]
    public class FileSearchCleanResultResponse : DefaultResponse
    {
        public long CleanedSize { get; set; }
        public long TotalAvailableSize { get; set; }
    }

    [System.Serializable]
    public class FetchSearchItemInfosResponse : DefaultResponse
    {
        public BasicInfo BasicInfo { get; set; }
    }

    [System.Serializable]
    public class SearchFile
    {
        public string FileName { get; set; }
        public long Size { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long Id { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Uses the System.IO.FileAttributes flags, so one value can combine several, such as
        /// Hidden with ReadOnly.
        /// </summary>
        public System.IO.FileAttributes Attributes { get; set; }
    }

    [System.Serializable]
    public class LoadedDrive
    {
        public string Root { get; set; }
        public int Items{ get; set; }
    }
}
