/*
 * Defines how service deployments are started by deploy message or cancelled by service
 * identifier, with completed and skipped deployments reported through events.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IDeploymentManager
    {
        event EventHandler<DeploymentCompletedEventArgs> DeploymentCompleted;
        event EventHandler<DeploymentSkippedEventArgs> DeploymentSkipped; 

        void Deploy(ServiceDeployMessage deployMessage);

        void Cancel(string serviceIdentifier);
    }
}
