/*
 * Contract for deploying a ServiceInstallTask, with a state-change event and a flag telling
 * whether installation has finished.
 */
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAbsExtensionInstaller
    {
        event System.EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        bool IsInstallationFinished { get; }

        void Deploy(ServiceInstallTask serviceInstallTask);
    }
}
