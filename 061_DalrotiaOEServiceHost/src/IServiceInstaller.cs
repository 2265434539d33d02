/*
 * Deploys a service install task and reports deployment state changes through an event.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceInstaller
    {
        event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;
        void Deploy(ServiceInstallTask serviceInstallTask);
    }
}
