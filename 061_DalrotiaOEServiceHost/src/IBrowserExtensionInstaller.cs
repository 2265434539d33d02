/*
 * Contract for deploying a browser extension from a ServiceInstallTask, raising state-change
 * events and exposing whether installation has finished.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IBrowserExtensionInstaller
    {
        event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;
        bool IsInstallationFinished { get; }
        string ExtensionType { get; }
        void Deploy(ServiceInstallTask serviceInstallTask);
    }
}
