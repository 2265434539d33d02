using System;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Service installation queue. Defers install request strategically ie. only installs if no other product
    /// are currently being deployed.
    /// </summary>
    public interface IServiceInstallQueue
    {
        /// <summary>
        /// Raised for every deployment state change, download progress included.
        /// </summary>
        event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        /// <summary>
        /// Enqueues a service install request.
        /// </summary>
        void EnqueueServiceInstall(ServiceInstallTask serviceInstallTask);

        /// <summary>
        /// True while any install task is queued or running.
        /// </summary>
        bool HasTask();
    }
}
