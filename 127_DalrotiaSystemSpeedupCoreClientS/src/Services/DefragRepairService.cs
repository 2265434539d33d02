/*
 * Specialises RepairServiceBase by supplying a single value, the host service registration name,
 * fixed to "Defrag"; all other behaviour comes from the base class.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class DefragRepairService : RepairServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get
            {
                return "Defrag";
            }
        }
    }
}
