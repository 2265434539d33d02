/*
 * Client-side proxy for the master cleaner host that forwards start, cancel and status calls
 * through the inherited SendRequest. A local cancel flag is set false by Start and true by Cancel.
 * GetStatus uses it to report a host-side Finished as Cancelled, so Start must come first for each
 * fresh run or a stale flag carries over.
 */
using System;
using System.Dynamic;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientMasterCleanerService : ClientBaseService, IMasterCleanerServiceClient
    {
        private bool _cancelled;

        protected override Type HostServiceType
        {
            get { return typeof(IMasterCleanerServiceHost); }
        }

        public DefaultResponse Start(MasterServiceStartCleanArgs args)
        {
            _cancelled = false;
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Cancel()
        {
            // The flag is set before the request is sent and stays set whatever the host answers.
            _cancelled = true;
            return SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public MasterServiceStatusResponse<MasterCleanerStatistics> GetStatus()
        {
            var response = SendRequest<MasterServiceStatusResponse<MasterCleanerStatistics>>(System.Reflection.MethodBase.GetCurrentMethod());
            // Example: Start, then Cancel, then the host answers Finished, and the caller sees
            // Cancelled. Without Cancel, Finished passes through unchanged.
            if (_cancelled && response.Response == EResponse.Finished)
            {
                response.Response = EResponse.Cancelled;
            }
            return response;
        }
    }
}
