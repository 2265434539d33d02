/*
 * Turns one raw TFSItem record and its owning container into an IFSItem.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public interface IFileSystemItemFactory
    {
        IFSItem Create(TFSItem item, IFileSystemItemContainer fs);
    }
}
