/*
 * Contract for starting and cancelling a deployment, reading its progress and toggling whether
 * installing is allowed.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Deployment
{
    public interface IDeploymentService
    {
        int Progress { get; }
        bool AllowInstalling { get; set; }
        event EventHandler<DeployProgressChangedEventArgs> DeployProgressChanged;
        void DeployAsync();
        void Cancel();
    }
}
