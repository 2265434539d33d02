/*
 * CPU usage contract: start a process list, read its status and close a process; the client also
 * receives the calculated list by event.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICpuUsageServiceBase
    {
        DefaultResponse StartGetProcessList();

        ProcessListResponse GetStatusProcessList();

        DefaultResponse CloseProcess(CloseProcessArgs args);
    }

    public interface ICpuUsageServiceClient : ICpuUsageServiceBase
    {
        event System.Action<ProcessListResponse> OnProcessUsageCalculated;
    }
}
