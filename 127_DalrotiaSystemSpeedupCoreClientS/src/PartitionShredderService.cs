/*
 * Client proxy for the host's partition shredder, with two polled operations that both use
 * GetStatus. Shred raises OnStarted, OnProgress and OnFinished in the same pattern as the file
 * shredder. QueryPhysicalDisks polls until the status leaves InProgress and raises OnDisks with
 * its disk data. The _queryDisks flag lets only one disk poller run at a time; while it is set,
 * further calls just resend the request.
 */
using System;
using System.Reflection;

using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Services.Interface.Response;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    class PartitionShredderService : ClientBaseService, IPartitionShredderServiceClient
    {
        #region [Private Data]

        /// <summary>
        /// True from the start of a disk query until its poller has raised OnDisks.
        /// </summary>
        private bool _queryDisks = false;

        #endregion

        #region [Base class overrides]

        protected override Type HostServiceType { get { return typeof(IPartitionShredderServiceHost); } }

        #endregion

        #region IPartitionShredderService members
        public DefaultResponse Shred(PartitionShredderArgs args)
        {
            var resp = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Only an accepted or already running shred raises events; any other reply returns
            // without a poller.
            if (resp.Response == EResponse.NoError || resp.Response == EResponse.InProgress)
            {
                OnStarted?.Invoke(this);

                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
                {
                    PartitionShredderResponse status = GetStatus();

                    // The shred poller and the disk poller both call this same GetStatus request.
                    while (status.Response == EResponse.InProgress)
                    {
                        OnProgress?.Invoke(this, status.ProgressArgs);

                        System.Threading.Thread.Sleep(50);
                        status = GetStatus();
                    }

                    OnFinished?.Invoke(this, status.FinishedArgs);

                });

            }
            return resp;
        }
        #endregion

        public DefaultResponse Cancel()
        {
           return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public PartitionShredderResponse GetStatus()
        {
            return SendRequest<PartitionShredderResponse>(MethodBase.GetCurrentMethod());
        }


        #region IPartitionShredderServiceEvents
        public event PartitionShredderStartedEventHandler OnStarted;
        public event PartitionShredderProgressEventHandler OnProgress;
        public event PartitionShredderFinishedEventHandler OnFinished;
        public event PartitionShredderDisksEventHandler OnDisks;
        #endregion
        
        public DefaultResponse QueryPhysicalDisks()
        {
            if (true != _queryDisks)
            {
                _queryDisks = true;

                var resp = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

                // The poller starts after the request is sent, so its first status belongs to
                // this operation.
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
                {
                    PartitionShredderResponse status = GetStatus();


                    // This loop raises no progress events; only the final status's DisksArgs reach
                    // handlers.
                    while (status.Response == EResponse.InProgress)
                    {
                        System.Threading.Thread.Sleep(50);
                        status = GetStatus();
                    }

                    OnDisks?.Invoke(this, status.DisksArgs);
                    // The flag is cleared only after OnDisks, so a handler that calls
                    // QueryPhysicalDisks again takes the plain resend path below.
                    _queryDisks = false;
                });
                return resp;
            }

            // A call made while a query is running still reaches the host but starts no second
            // poller, so it raises no OnDisks of its own.
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }
    }
}
