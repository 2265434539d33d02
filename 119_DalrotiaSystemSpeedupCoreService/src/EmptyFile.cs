/*
 * Describes one file entry with its name, size, known type, modification time, numeric id and
 * path, serializable so it can be transferred.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class EmptyFile
    {
        public string FileName { get; set; }
        public long Size { get; set; }
        public KnownFileTypes Type { get; set; }
        public DateTime ModifiedDate { get; set; }
        public long Id { get; set; }
        public string Path { get; set; }
    }
}
