/*
 * Base class for hosted services. It derives from ServiceCommunicationBase, and Unity injects its
 * IHostCommunicationService.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostBaseService : ServiceCommunicationBase
    {
        [Dependency]
        public IHostCommunicationService HostCommunicationService { get; set; }
    }
}
