using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;
using System;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    /// <summary>
    /// Service that manages the Battery status.    
    /// </summary>
    public class ClientBatteryService : ClientBaseService, IBatteryServiceClient
    {
        /// <summary>
        /// Type of the Host Service
        /// </summary>
        protected override Type HostServiceType
        {
            // Tells the base class which host contract receives the requests.
            get { return typeof(IBatteryServiceHost); }
        }

        /// <summary>
        /// Returns the Battery Info
        /// </summary>
        /// <returns>Battery Information</returns>
        public BatteryGetBatteryInfo GetBatteryInfo()
        {
            // The request is routed by this method's name, so the name must match the host
            // operation.
            return SendRequest<BatteryGetBatteryInfo>(MethodBase.GetCurrentMethod());
        }
    }
}
