/*
 * Client-side proxy for a shredding job that runs on a host service. Each public method forwards
 * its arguments through SendRequest, tagged with the calling method, to the host type named by
 * HostServiceType. Shred starts the job, then a background task polls GetStatus until the host
 * stops reporting WORKING. Each WORKING poll becomes an OnProgress event and the last poll becomes
 * OnFinished. Cancel only sends a request; the poll loop notices the status change by itself.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Client.Services.Services;
using Dalrotia.Optimizer.Core.Common.Library;

namespace Dalrotia.Optimizer.Core.Client.Services
{
    internal class FileShredderService : ClientBaseService, IFileShredderServiceClient
    {
        protected override Type HostServiceType
        {
            get 
            {
                return typeof(IFileShredderServiceHost);
            }
        }

        public DefaultResponse Shred(FileShredderArgs args)
        {
            DefaultResponse response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // WORKING counts as accepted too; any other reply is returned at once, with no events
            // and no polling.
            if (response.Response == EResponse.SUCCESS || response.Response == EResponse.WORKING)
            {
                if (OnStarted != null)
                {
                    // Raised on the caller's thread before polling starts, so handlers always see
                    // the start before any progress.
                    OnStarted(this);
                }

                // The result is computed on another thread since the FileShredder could take a long time between operations
                // and we want to avoid the main thread to be blocked.
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // Progress and finish handlers run on this task's thread, not on the caller's.
                    ShredderResponse result = GetStatus();
                    while (result.Response == EResponse.WORKING)
                    {
                        if (OnProgress != null)
                        {
                            OnProgress(this, result.ProgressArgs);
                        }

                        // About 20 polls a second; for example, a two-second shred yields roughly
                        // 40 OnProgress events.
                        Thread.Sleep(50);
                        result = GetStatus();
                    }

                    if (OnFinished != null)
                    {
                        OnFinished(this, result.FinishedArgs);
                    }
                });
            }

            return response;
        }

        public ShredderResponse GetStatus()
        {
            return SendRequest<ShredderResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Cancel()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        #region Events

        public event StartedEventHandler OnStarted;
        public event ProgressEventHandler OnProgress;
        public event FinishedEventHandler OnFinished;

        #endregion
    }
}
