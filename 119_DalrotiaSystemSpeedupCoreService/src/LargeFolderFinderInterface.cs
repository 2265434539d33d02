/*
 * Responses for the large folder finder, built around LargeFolderInfo. It describes one file or
 * folder with its own and recursive size and counts, a float SizePercentage, compression state and
 * the ids of child folders. The other responses wrap one info, a list of them, a root drive with
 * the total root count, available size, per-item compression results or deletion totals.
 */
using System;
using System.Collections.Generic;

using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class LargeFolderFinderProgressResponse : DefaultResponse
    {
        public double Progress { get; set; }
    }

    [System.Serializable]
    public class LargeFolderGetInfoResponse : DefaultResponse
    {
        public LargeFolderInfo Info { get; set; }
    }

    [System.Serializable]
    public class LargeFolderFolderFilesResponse : DefaultResponse
    {
        public List<LargeFolderInfo> Files { get; set; }
    }

    [System.Serializable]
    public class LargeFolderFinderRootDriveScanResultResponse : DefaultResponse
    {
        public LargeFolderInfo RootDrive { get; set; }
        public int TotalRootDriveCount { get; set; }
    }
        
    [System.Serializable]
    public class LargeFolderFinderAvailableSizeResponse : DefaultResponse
    {
        public long TotalAvailableSize { get; set; }
    }
     
    [System.Serializable]
    public class LargeFolderFinderCompressionResponse : DefaultResponse
    {
        /// <summary>
        /// Keyed by a long item id. Each Tuple pairs a bool with a long, so one entry reports the
        /// outcome for one item.
        /// </summary>
        public Dictionary<long,Tuple<bool,long>> CompressionSuccess { get; set; }
    }
    
    [System.Serializable]
    public class LargeFolderFinderDeletionResponse : DefaultResponse
    {
        public bool AllItemsDeleted { get; set; }
        public long DeletedFileSize { get; set; }
    }

    /// <summary>
    /// Derives from DefaultResponse, so every info, even one inside a list, carries its own
    /// Response and the Message strings.
    /// </summary>
    [System.Serializable]
    public class LargeFolderInfo : DefaultResponse
    {
        public bool HasAccess { get; set; }
        public bool IsRootDirectory { get; set; } // set by the host's large folder finder (095), declared nowhere
        public string Name { get; set; }
        public string FullPath { get; set; }
        public long ItemIdWithDriveId { get; set; }
        public long Size { get; set; }
        public long RecursiveSize { get; set; }
        public uint FileCount { get; set; }
        public uint RecursiveFileCount { get; set; }
        public bool IsDirectory { get; set; }
        public long[] Folders { get; set; }
        public uint RecursiveFolderCount { get; set; }
        public float SizePercentage { get; set; }
        public bool IsCompressed { get; set; }
        public bool IsCompressible { get; set; }
    }
}
