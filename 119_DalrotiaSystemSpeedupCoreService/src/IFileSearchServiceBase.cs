/*
 * File search contract with Load, Unload, Search, Order and GetFile. Load and search progress are
 * read by two separate queries that match the client's two events, OnLoadProgress and
 * OnFileSearchProgress.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IFileSearchServiceBase
    {
        DefaultResponse Load(FileSearchLoadArgs args);

        DefaultResponse Unload();

        DefaultResponse Search(FileSearchSearchArgs args);

        FileSearchOrderResponse Order(FileSearchOrderArgs args);

        FileSearchLoadProgressResponse QueryLoadProgress();

        FileSearchScanProgressResponse QuerySearchProgress();

        FileSearchGetFileResponse GetFile(FileSearchGetFileArgs args);
    }

    public interface IFileSearchServiceClient : IFileSearchServiceBase
    {
        event FileSearchProgressEventHandler OnLoadProgress;

        event FileSearchEventHandler OnFileSearchProgress;
    }
}
