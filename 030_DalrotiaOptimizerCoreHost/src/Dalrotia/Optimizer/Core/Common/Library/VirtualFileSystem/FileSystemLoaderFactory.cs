/*
 * Resolves an IFileSystemLoader from the injected Unity container, using the FileSystemType
 * value's enum name as the registration name.
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public class FileSystemLoaderFactory : IFileSystemLoaderFactory
    {
        [Dependency]
        public IUnityContainer Container
        {
            get;
            set;
        }

        public IFileSystemLoader Create(FileSystemType fsType)
        {
            return Container.Resolve<IFileSystemLoader>(fsType.ToString());
        }
    }
}
