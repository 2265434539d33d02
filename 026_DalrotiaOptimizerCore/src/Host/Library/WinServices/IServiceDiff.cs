/*
 * A service's current state paired with its earlier status and startup type, and that earlier
 * state as an IServiceBase.
 */
using System.ServiceProcess;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IServiceDiff: IServiceBase
    {
        ServiceControllerStatus OldStatus { get;}

        ServiceStartupType OldStartType { get;  }

        IServiceBase GetOldState();
    }
}
