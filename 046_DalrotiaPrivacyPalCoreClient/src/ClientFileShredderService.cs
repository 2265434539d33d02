/*
 * Client-side proxy for the file shredder. Shred sends the request, and when the host answers OK
 * or InProgress it raises OnStarted on the caller's thread. It then starts a background task that
 * polls GetStatus every 250 ms. While the status is InProgress, the host's ProgressArgs go to
 * OnProgress; once the status is anything else, OnFinished is raised with the host's FinishedArgs.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientFileShredderService : ClientBaseService, IFileShredderServiceClient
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
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            if ((response.Response != EResponse.OK) && (response.Response != EResponse.InProgress))
            {
                return response;
            }

            // OnStarted fires synchronously, before the poll task starts, so its handlers run
            // before Shred returns.
            if (OnStarted != null)
            {
                OnStarted(this);
            }

            // The task is not stored, so each accepted Shred call starts its own poll loop.
            TaskFactory.Start(
                MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    var progressResponse = GetStatus();
                    while (progressResponse.Response == EResponse.InProgress)
                    {
                        if (OnProgress != null)
                        {
                            OnProgress(this, progressResponse.ProgressArgs);
                        }
                        Thread.Sleep(250);
                        progressResponse = GetStatus();
                    }

                    // OnFinished fires for every ending status, not only success; handlers must
                    // read FinishedArgs to learn the outcome.
                    if (OnFinished != null)
                    {
                        OnFinished(this, progressResponse.FinishedArgs);
                    }
                });
            return response;
        }

        public DefaultResponse Cancel()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public ShredderResponse GetStatus()
        {
            return SendRequest<ShredderResponse>(MethodBase.GetCurrentMethod());
        }

        #region EventsProperties

        public event StartedEventHandler OnStarted;

        public event ProgressEventHandler OnProgress;

        public event FinishedEventHandler OnFinished;

        #endregion
    }
}
