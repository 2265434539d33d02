/*
 * Empty-file finder contract with the same shape as the duplicate and large file finders: path
 * selection from IFileFinderService, separate scan and clean starts that return a DefaultResponse,
 * typed progress, scan and clean results, item details fetched by argument, and cancellation with
 * a status query. The client adds progress and cancellation events.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IEmptyFileFinderServiceBase : IFileFinderService
    {
        DefaultResponse StartScan(EmptyFileFinderStartScanArgs args);

        DefaultResponse StartClean(EmptyFileFinderStartCleanArgs args);

        DefaultResponse Cancel();

        DefaultResponse QueryCancelStatus();

        EmptyFileFinderProgressResponse QueryProgress();

        EmptyFileFinderScanResultResponse QueryScanResult();

        FetchEmptyItemInfosResponse FetchEmptyItemInfos(FetchEmptyItemInfosArgs args);

        EmptyFileFinderCleanResultResponse QueryCleanResult();
    }

    public interface IEmptyFileFinderServiceClient : IEmptyFileFinderServiceBase, IFileFinderService
    {
        event EmptyFileFinderProgressEventHandler OnEmptyFileFinderProgress;

        event EmptyFileFinderCancelledEventHandler OnEmptyFileFinderCancelled;
    }
}
