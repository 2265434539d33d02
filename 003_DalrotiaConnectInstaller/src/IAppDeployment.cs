/*
 * Contract for one app's deployment, which callers start and stop; it reports state changes
 * through an event and keeps its last error.
 */
using System;

namespace Dalrotia.Connect.Installer
{
    public interface IAppDeployment
    {
        event EventHandler<AppDeploymentProgressEventArgs> DeploymentStateChanged;

        IAppInfo ProductInfo { get; }
        ErrorInfo LastDeploymentError { get; }
        void Start();
        void Stop();
    }
}
