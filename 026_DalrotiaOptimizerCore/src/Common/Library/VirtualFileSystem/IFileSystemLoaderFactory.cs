/*
 * Returns an IFileSystemLoader chosen by the given FileSystemType value.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public interface IFileSystemLoaderFactory
    {
        IFileSystemLoader Create(FileSystemType fsType);
    }
}
