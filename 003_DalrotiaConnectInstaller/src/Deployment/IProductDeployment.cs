/*
 * One product's deployment, started and stopped on demand, exposing its current state, progress,
 * product info and last error, and raising DeploymentStateChanged for state changes.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment
{
    public interface IProductDeployment
    {
        event EventHandler<ProductDeploymentProgressEventArgs> DeploymentStateChanged;

        ProductDeploymentState CurrentState { get; }

        int CurrentProgress { get; }

        IProductInfo ProductInfo { get; }

        ErrorInfo LastDeploymentError { get; }

        void Start();

        void Stop();
    }
}
