/*
 * Large folder finder contract on top of the path selection from IFileFinderService. It has no
 * clean step; instead the scan result is read for a selected root drive, folder contents and info
 * are fetched per item, the available size is read, and one item can be compressed, with its last
 * result queried afterwards. The client adds progress and cancellation events and a delete of a
 * folder or file with the user's rights, which the base contract does not have.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ILargeFolderFinderServiceBase : IFileFinderService
    {
        DefaultResponse StartScan(LargeFolderFinderStartScanArgs args);

        DefaultResponse Cancel();

        DefaultResponse QueryCancelStatus();

        LargeFolderFinderProgressResponse QueryProgress();

        LargeFolderFinderRootDriveScanResultResponse QueryScanResult(LargeFolderFinderSelectedRootDriveArgs args);

        LargeFolderFolderFilesResponse GetFilesOfFolder(LargeFolderFinderGetItemInfoArgs args);

        LargeFolderGetInfoResponse GetFolderInfo(LargeFolderFinderGetItemInfoArgs args);

        LargeFolderFinderAvailableSizeResponse GetAvailableSize();

        DefaultResponse StartCompressionForItem(LargeFolderFinderItemCompressionArgs args);

        LargeFolderFinderCompressionResponse QueryLastCompressionResult();
    }

    public interface ILargeFolderFinderServiceClient : ILargeFolderFinderServiceBase, IFileFinderService
    {
        event LargeFolderFinderProgressEventHandler OnLargeFolderFinderProgress;

        event LargeFolderFinderCancelledEventHandler OnLargeFolderFinderCancelled;

        LargeFolderFinderDeletionResponse DeleteFolderOrFileWithUserRights(string path, bool isDirectory);
    }
}
