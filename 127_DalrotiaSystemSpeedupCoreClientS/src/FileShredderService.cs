/*
 * Client proxy for the host's file shredder. Shred sends the job and, if the host accepts it or
 * reports it already running, raises OnStarted on the calling thread. It then polls GetStatus
 * every 50 ms on a background task, raising OnProgress for each in-progress status and OnFinished
 * with the first other status. Cancel only sends a request; the poller stops once GetStatus no
 * longer reports InProgress.
 */
using System;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    class FileShredderService :
        ClientBaseService,
        IFileShredderServiceClient
    {
        #region IFileShredderServiceEvents 

        public event StartedEventHandler OnStarted;
        public event ProgressEventHandler OnProgress;
        public event FinishedEventHandler OnFinished;
        #endregion

        #region [Base class overrides]

        protected override Type HostServiceType { get { return typeof(IFileShredderServiceHost); } }

        #endregion

        #region Members

        #region IFileShredderService
        public DefaultResponse Shred(FileShredderArgs args)
        {
            DefaultResponse resp = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod()); // start

            // Any other reply is returned with no event raised and no poller started.
            if (resp.Response == EResponse.NoError || resp.Response == EResponse.InProgress)
            {
                if (OnStarted != null)
                {
                    OnStarted(this);
                }

                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
                {
                    ShredderResponse status = GetStatus(); // send progress request

                    // A job that ends before the first status poll raises OnFinished without any
                    // OnProgress.
                    while (status.Response == EResponse.InProgress)
                    {
                        if (OnProgress != null)
                        {
                            OnProgress(this, status.ProgressArgs);
                        }

                        // At 50 ms per round, a ten-second job sends about 200 status requests.
                        System.Threading.Thread.Sleep(50);
                        status = GetStatus(); // send progress request 
                    }

                    if (OnFinished != null)
                    {
                        OnFinished(this, status.FinishedArgs);
                    }

                });

            }
            return resp;
        }

        public ShredderResponse GetStatus()
        {
            return SendRequest<ShredderResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Cancel()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        #endregion

        #endregion
    }
}
