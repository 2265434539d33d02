/*
 * Scans one drive and hands back, through out parameters, the five lists that
 * IFileSystemItemContainer exposes; Cancel takes no arguments.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public interface IFileSystemLoader
    {
        void Load(System.IO.DriveInfo drive, out List<TFSItem> items, out List<string> names, out List<List<int>> subItems, out List<long> sizes, out List<FileAttributes> attributes);
        void Cancel();
    }
}
