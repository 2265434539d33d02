/*
 * Disk explorer contract: folder info, a folder size request and its status, all keyed by the same
 * DiskExplorerFolderInfoArgs.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDiskExplorerServiceBase
    {
        DiskExplorerFolderInfoResponse GetFolderInfo(DiskExplorerFolderInfoArgs args);

        DefaultResponse RequestFolderSize(DiskExplorerFolderInfoArgs args);

        DiskExplorerFolderSizeResponse GetStatus(DiskExplorerFolderInfoArgs args);
    }
}
