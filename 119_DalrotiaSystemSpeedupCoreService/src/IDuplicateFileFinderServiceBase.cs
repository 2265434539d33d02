/*
 * Duplicate finder contract built on the saved path selection from IFileFinderService. Scan and
 * clean are started separately and return only a DefaultResponse, while progress, the scan result,
 * fetched item details and the clean result are read through the typed Query and Fetch calls.
 * Cancel and QueryCancelStatus handle stopping, and the client adds progress and cancellation
 * events.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDuplicateFileFinderServiceBase : IFileFinderService
    {
        DefaultResponse StartScan(DuplicateFileFinderStartScanArgs args);

        DefaultResponse StartClean(DuplicateFileFinderStartCleanArgs args);

        DefaultResponse Cancel();

        DefaultResponse QueryCancelStatus();

        DuplicateFileFinderProgressResponse QueryProgress();

        DuplicateFileFinderScanResultResponse QueryScanResult();

        FetchDuplicateItemInfosResponse FetchDuplicateItemInfos(FetchDuplicateItemInfosArgs args);

        DuplicateFileFinderCleanResultResponse QueryCleanResult();
    }

    public interface IDuplicateFileFinderServiceClient : IDuplicateFileFinderServiceBase, IFileFinderService
    {
        event DuplicateFileFinderProgressEventHandler OnDuplicateFileFinderProgress;

        event DuplivateFileFinderCancelledEventHandler OnDuplicateFileFinderCancelled;
    }
}
