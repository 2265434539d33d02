/*
 * A serializable tree node that describes one file or folder, with its size and counts.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class LargeFolderItem
    {
        public string FullPath { get; set; }
        public string LastPath { get; set; }
        public long Size { get; set; }
        public long ItemIdWithDriveId { get; set; }
        public bool IsDirectory { get; set; }
        /// <summary>
        /// Child nodes of the same type form the tree; this is null until assigned.
        /// </summary>
        public List<LargeFolderItem> SubItems { get; set; }
        /// <summary>
        /// These counts are unsigned, so they cannot hold negative values.
        /// </summary>
        public uint FileCount { get; set; }
        public uint FolderCount { get; set; }
        public float SizePercentage { get; set; }
        public bool IsCompressed { get; set; }
    }
}
