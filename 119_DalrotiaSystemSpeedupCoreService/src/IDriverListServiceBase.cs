/*
 * Driver list contract: query the list, read it back, and export it to a file path; the client
 * also gets an event when the query finishes.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDriverListServiceBase
    {
        DriverQueryResponse QueryDriverList();

        DriverListResponse GetDriverList();

        DefaultResponse ExportDriverListToFile(FilePathArgs args);
    }

    public interface IDriverListServiceClient : IDriverListServiceBase
    {
        event OnGetDriverListFinished OnFinishedQueryDrivers;
    }
}
