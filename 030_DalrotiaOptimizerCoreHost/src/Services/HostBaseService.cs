/*
 * Service communication base that receives its host communication service through Unity property
 * injection, marked by the Dependency attribute.
 */
using System.ServiceProcess;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class HostBaseService : ServiceCommunicationBase
    {
        [Dependency]
        public IHostCommunicationService HostCommunicationService { get; set; }
    }
}
