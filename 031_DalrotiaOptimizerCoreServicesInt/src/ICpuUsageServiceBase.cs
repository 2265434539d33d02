/*
 * Starts building the process list, reads the resulting list through its status call, and closes a
 * chosen process.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICpuUsageServiceBase
    {
        DefaultResponse StartGetProcessList();

        ProcessListResponse GetStatusProcessList();

        DefaultResponse CloseProcess(CloseProcessArgs args);
    }
}
