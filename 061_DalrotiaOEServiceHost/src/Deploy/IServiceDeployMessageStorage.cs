/*
 * Holds service deploy messages: add one, list all of them, or remove one by its service
 * identifier.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IServiceDeployMessageStorage
    {
        List<ServiceDeployMessage> Get();
        void Remove(string serviceIdentifier);
        void Add(ServiceDeployMessage deployMessage);
    }
}
