/*
 * Maps a file system type to its loader: NTFS gets the master file table reader, every other type
 * gets the generic directory walker, with a new instance on each call.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public class FileSystemLoaderFactory_noUnity : IFileSystemLoaderFactory
    {
        public IFileSystemLoader Create(FileSystemType fsType)
        {
            switch (fsType)
            {
                case FileSystemType.NTFS:
                    return new FileSystemNtfs();
                default:
                    return new FileSystemGeneric();
            }
        }
    }
}
