/*
 * Large file finder contract with the same shape as the duplicate and empty file finders: path
 * selection from IFileFinderService, scan and clean started separately with only a DefaultResponse
 * back, and typed progress, scan and clean results, plus item details fetched by argument and
 * cancellation with a status query. The client adds progress and cancellation events.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ILargeFileFinderServiceBase : IFileFinderService
    {
        DefaultResponse StartScan(LargeFileFinderStartScanArgs args);

        DefaultResponse StartClean(LargeFileFinderStartCleanArgs args);

        DefaultResponse Cancel();

        DefaultResponse QueryCancelStatus();

        LargeFileFinderProgressResponse QueryProgress();

        LargeFileFinderScanResultResponse QueryScanResult();

        FetchLargeItemInfosResponse FetchLargeItemInfos(FetchLargeItemInfosArgs args);

        LargeFileFinderCleanResultResponse QueryCleanResult();
    }

    public interface ILargeFileFinderServiceClient : ILargeFileFinderServiceBase, IFileFinderService
    {
        event LargeFileFinderProgressEventHandler OnLargeFileFinderProgress;

        event LargeFileFinderCancelledEventHandler OnLargeFileFinderCancelled;
    }
}
