/*
 * Cleaner item describing one file by path and name, with size and attributes; the full name and
 * modified time are read-only here.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICleanerFileItem : ICleanerItem
    {
        string              FilePath { get; set; }
        string              FileName { get; set; }
        long                Size { get; set; }
        int                 Attributes { get; set; }
        string              FullFileName { get; }
        DateTime            ModifiedTime { get; }
        string              EntryKey { get; set; }
    }
}
