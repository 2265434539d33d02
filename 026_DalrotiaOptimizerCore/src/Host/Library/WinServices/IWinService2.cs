/*
 * Read-write status and startup type, unlike the read-only pair in IServiceBase.
 */
using System.ServiceProcess;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IWinService2
    {
        System.ServiceProcess.ServiceControllerStatus Status { get; set; }

        ServiceStartupType StartType { get; set; }
    }
}
