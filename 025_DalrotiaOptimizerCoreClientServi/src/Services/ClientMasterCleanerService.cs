/*
 * Client for the cleaner host, identified by IMasterCleanerServiceHost, that forwards Start,
 * Cancel and GetStatus through the base SendRequest. Each call passes its own method metadata. A
 * local cancel flag lets GetStatus report Cancelling while the host still says Running.
 */
namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    using System;
    using System.Reflection;

    using Dalrotia.Optimizer.Core.Services.Interface;

    public class ClientMasterCleanerService : ClientBaseService, IMasterCleanerServiceClient
    {
        /// <summary>
        /// Set by Cancel and cleared only by Start.
        /// </summary>
        private bool _cancelled;

        protected override Type HostServiceType
        {
            get
            {
                return typeof(IMasterCleanerServiceHost);
            }
        }

        public DefaultResponse Start(MasterServiceStartCleanArgs args)
        {
            _cancelled = false;
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse Cancel()
        {
            _cancelled = true;
            return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
        }

        public MasterServiceStatusResponse<MasterCleanerStatistics> GetStatus()
        {
            var status = SendRequest<MasterServiceStatusResponse<MasterCleanerStatistics>>(MethodInfo.GetCurrentMethod());

            // For example, after Cancel a Running reply becomes Cancelling; any other value, or
            // any reply before Cancel, is returned as received.
            if (_cancelled && status.Response == EResponse.Running)
            {
                status.Response = EResponse.Cancelling;
            }

            return status;
        }
    }
}
