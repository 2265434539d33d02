/*
 * Produces an FSItem wrapper for one record and its container; nothing is cached.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public class FileSystemItemFactory : IFileSystemItemFactory
    {
        public IFSItem Create(TFSItem item, IFileSystemItemContainer fs)
        {
            return new FSItem(item, fs);
        }
    }
}
