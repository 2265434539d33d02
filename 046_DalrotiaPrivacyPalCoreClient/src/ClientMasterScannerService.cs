/*
 * Client-side proxy for the master scanner. StartScan logs, sends the request and, only on an OK
 * reply, starts a background task that polls GetStatus every PollInterval (250 ms). Each
 * InProgress status is passed to OnScanProgress as is. When any other status arrives, the loop
 * ends and OnScanFinished fires without saying how the scan ended.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientMasterScannerService : ClientBaseService, IMasterScannerServiceClient
    {
        private const int PollInterval = 250;

        protected override Type HostServiceType
        {
            get { return typeof (IMasterScannerServiceHost); }
        }

        public DefaultResponse StartScan(MasterScannerStartScanArgs args)
        {
            Log.Verbose(LogModule.Console, "Starting master scan");
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Unlike the encryption and shredder clients, an InProgress reply here is returned
            // like a refusal, with no polling.
            if (response.Response != EResponse.OK)
            {
                return response;
            }

            TaskFactory.Start(
                "StartMasterScan",
                delegate
                    {
                        Log.Verbose(LogModule.Console, "Waiting for master scan finished");

                        // The first status is fetched at once, so a scan that has already ended
                        // raises no progress event but still raises OnScanFinished.
                        for (var statusResponse = GetStatus();
                             statusResponse.Response == EResponse.InProgress;
                             statusResponse = GetStatus())
                        {
                            if (OnScanProgress != null) OnScanProgress(this, statusResponse);
                            Thread.Sleep(PollInterval);
                        }

                        Log.Verbose(LogModule.Console, "Master scan is finished");

                        if (OnScanFinished != null) OnScanFinished(this);
                    });

            return response;
        }

        public ScannerStatusResponse GetStatus()
        {
            return SendRequest<ScannerStatusResponse>(MethodBase.GetCurrentMethod());
        }

        public event ScanFinishedEventHandler OnScanFinished;

        public event ScanProgressEventHandler OnScanProgress;
    }
}
