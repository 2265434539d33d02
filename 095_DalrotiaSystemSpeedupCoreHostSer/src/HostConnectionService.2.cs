/*
 * Exposes a request that stops host communication and reports the outcome as a DefaultResponse.
 */
using System.ComponentModel;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;


namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostConnectionService : HostBaseService
    {
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Maps the boolean from HostCommunicationService.Stop to Success or Error; the property
        /// must be assigned before this call, since it is used without a null check.
        /// </summary>
        public DefaultResponse Stop()
        {
            if (HostCommunicationService.Stop())
            {
                return new DefaultResponse { Response = EResponse.Success };
            }

            return new DefaultResponse { Response = EResponse.Error };
        }
    }
}
