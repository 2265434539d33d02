/*
 * Client for the scanner host, identified by IMasterScannerServiceHost, that forwards Start,
 * Cancel and GetStatus through the base SendRequest with each call's own method metadata. It keeps
 * no cancel flag, so the host's status is returned as sent.
 */
namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    using System;
    using System.Reflection;

    using Dalrotia.Optimizer.Core.Services.Interface;

    public class ClientMasterScannerService : ClientBaseService, IMasterScannerServiceClient 
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IMasterScannerServiceHost);
            }
        }

        public DefaultResponse Start(MasterServiceStartScanArgs args)
        {
            // MethodInfo.GetCurrentMethod supplies this Start method itself as the request's
            // method argument.
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse Cancel()
        {
            return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
        }

        public MasterServiceStatusResponse<MasterScannerStatistics> GetStatus()
        {
            var status = SendRequest<MasterServiceStatusResponse<MasterScannerStatistics>>(MethodInfo.GetCurrentMethod());
            return status;
        }
    }
}
