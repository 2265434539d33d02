/*
 * Common view of a service: name, run status and startup type, plus comparison against another and
 * a restore string.
 */
using System.ServiceProcess;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IServiceBase
    {
        string Name { get; }

        ServiceControllerStatus Status { get; }

        ServiceStartupType StartType { get; }

        bool IsDifferent(IServiceBase s, bool permanent);

        string ToRestoreString();
    }
}
