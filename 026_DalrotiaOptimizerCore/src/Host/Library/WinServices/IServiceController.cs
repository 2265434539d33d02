/*
 * Mirrors the members of System.ServiceProcess.ServiceController behind an interface, but
 * DependentServices comes back as IServiceController while ServicesDependedOn and GetServices
 * still return concrete ServiceController arrays, and StartType uses this library's
 * ServiceStartupType.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IServiceController
    {
        List<IServiceController> DependentServices { get; }

        ServiceStartupType StartType { get; }
        
        string DisplayName { get;set;}

        string ServiceName { get;set; }

        ServiceController[] ServicesDependedOn { get; }

        ServiceType ServiceType { get; }

        ServiceControllerStatus Status { get; }

        void Close();

        void Continue();
        ServiceController[] GetServices();

        void Pause();

        void Start();

        void Stop();

    }
}
