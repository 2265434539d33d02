/*
 * Specialises ScannerServiceBase only by naming its host service registration "Defrag"; everything
 * else comes from the base class.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class DefragScannerService : ScannerServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get { return "Defrag"; }
        }
    }
}
