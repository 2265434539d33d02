/*
 * Deploys a service install task and reports its deployment state changes through
 * ServiceDeploymentStateChanged.
 */
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceInstaller
    {
        event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        void Deploy(ServiceInstallTask serviceInstallTask);
    }
}
