/*
 * Client-side proxy for the master scanner host. Start, cancel and status calls each pass their
 * reflected method, plus the args where present, to the inherited SendRequest. Unlike the cleaner
 * proxy, it keeps no local state, so GetStatus returns the host's answer untouched.
 */
using System;
using System.Dynamic;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientMasterScannerService : ClientBaseService, IMasterScannerServiceClient
    {
        /// <summary>
        /// Supplies the base class with the host interface these requests target.
        /// </summary>
        protected override Type HostServiceType
        {
            get { return typeof(IMasterScannerServiceHost); }
        }

        public DefaultResponse Start(MasterServiceStartScanArgs args)
        {
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Cancel()
        {
            return SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public MasterServiceStatusResponse<MasterScannerStatistics> GetStatus()
        {
            return SendRequest<MasterServiceStatusResponse<MasterScannerStatistics>>(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
