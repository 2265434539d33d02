/*
 * Holds one drive's scanned items as five parallel lists, the same five that
 * IFileSystemLoader.Load fills, plus the drive and its root string.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public interface IFileSystemItemContainer
    {
        List<TFSItem> Items { get; }
        List<string> Names { get; }
        List<List<int>> SubItems { get; }
        List<long> Sizes { get; }
        List<FileAttributes> Attributes { get; }
        System.IO.DriveInfo Drive { get; }
        string Rootdrive { get; }
    }
}
