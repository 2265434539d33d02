/*
 * Cleaner item for a file. Path, name, size, attributes, entry key and item count can be set,
 * while the full file name and modification time are read-only.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICleanerFileItem : ICleanerItem
    {
        string FilePath { get; set; }
        string FileName { get; set; }
        long Size { get; set; }
        int Attributes { get; set; }
        string FullFileName { get; }
        DateTime ModifiedTime { get; }
        string EntryKey { get; set; }
        long ItemsCount { get; set; }
    }
}
