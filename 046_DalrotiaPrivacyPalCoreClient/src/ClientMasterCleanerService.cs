/*
 * Client-side proxy for the master cleaner. StartClean logs, sends the request and, only on an OK
 * reply, starts a background task that polls GetStatus every PollInterval (250 ms). Each
 * InProgress status is passed to OnCleanProgress as is. When any other status arrives, the loop
 * ends and OnCleanFinished fires without saying how the clean ended.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientMasterCleanerService : ClientBaseService, IMasterCleanerServiceClient
    {
        private const int PollInterval = 250;

        protected override Type HostServiceType
        {
            get { return typeof (IMasterCleanerServiceHost); }
        }

        public DefaultResponse StartClean(MasterCleanerStartCleanArgs args)
        {
            Log.Verbose(LogModule.Console, "Starting master clean");
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Unlike the encryption and shredder clients, an InProgress reply here is returned
            // like a refusal, with no polling.
            if (response.Response != EResponse.OK)
            {
                return response;
            }

            TaskFactory.Start(
                "StartMasterClean",
                delegate
                    {
                        Log.Verbose(LogModule.Console, "Waiting for master clean finished");

                        // The first status is fetched at once, so a clean that has already ended
                        // raises no progress event but still raises OnCleanFinished.
                        for (var statusResponse = GetStatus();
                             statusResponse.Response == EResponse.InProgress;
                             statusResponse = GetStatus())
                        {
                            if (OnCleanProgress != null) OnCleanProgress(this, statusResponse);
                            Thread.Sleep(PollInterval);
                        }

                        Log.Verbose(LogModule.Console, "Master clean is finished");

                        if (OnCleanFinished != null) OnCleanFinished(this);
                    });

            return response;
        }

        public CleanerStatusResponse GetStatus()
        {
            return SendRequest<CleanerStatusResponse>(MethodBase.GetCurrentMethod());
        }

        public event CleanFinishedEventHandler OnCleanFinished;

        public event CleanProgressEventHandler OnCleanProgress;
    }
}
