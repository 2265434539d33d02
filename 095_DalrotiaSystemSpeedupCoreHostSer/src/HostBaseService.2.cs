/*
 * Base class for host-side services: it extends ServiceCommunicationBase and adds only a settable
 * HostCommunicationService property, which HostConnectionService.Stop relies on.
 */
using System.Windows;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.Exception;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostBaseService : ServiceCommunicationBase
    {
        #region Properties

        public IHostCommunicationService HostCommunicationService { get; set; }

        #endregion

       
    }
}
