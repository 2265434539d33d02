/*
 * Disposable interface whose single operation deploys previously stored deploy messages.
 */
using System;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IServicesListManager : IDisposable
    {
        void DeployStoredDeployMessages();
    }
}
