/*
 * Responses for the large file finder: progress as a double, scan results as LargeFile records,
 * freed against available size after cleaning, and path, name and date for one item. LargeFile
 * adds a file type to its name, size, date, id and path.
 */
using System;
using System.Collections.Generic;

using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class LargeFileFinderProgressResponse : DefaultResponse
    {
        public double Progress { get; set; }
    }

    [System.Serializable]
    public class LargeFileFinderScanResultResponse : DefaultResponse
    {
        public List<LargeFile> LargeFiles { get; set; }
    }

    [System.Serializable]
    public class LargeFileFinderCleanResultResponse : DefaultResponse
    {
        public long CleanedSize { get; set; }
        public long TotalAvailableSize { get; set; }
    }

    [System.Serializable]
    public class FetchLargeItemInfosResponse : DefaultResponse
    {
        public string Path { get; set; }
        public string FileName { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    [System.Serializable]
    public class LargeFile
    {
        public string FileName { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// KnownFileTypes comes from the virtual file system library imported above.
        /// </summary>
        public KnownFileTypes Type { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long Id { get; set; }
        public string Path { get; set; }
    }
}
