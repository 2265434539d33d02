/*
 * Client-side proxy for the boot optimizer: each public operation forwards its arguments through
 * SendRequest together with the calling method's MethodBase, then turns the reply into a typed
 * response. Analyze and Optimize also start a background task that polls GetStatus every 500 ms.
 * That task raises OnStarted, then OnProgress for each busy reply, then OnFinished. The shared
 * _cancelled flag is reset by those two calls and set by Stop, and the poller reads it only after
 * polling ends.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    internal class BootOptimizerService : Services.ClientPipeServiceBase, IBootOptimizerService
    {
        /// <summary>
        /// Non-null while a polling task runs. Analyze and Optimize start a poller only when it is
        /// null, and the task clears it as its last step, so a call made during polling does not
        /// start a second poller.
        /// </summary>
        private Task _pollTask;
        /// <summary>
        /// Set by Stop and cleared at the start of Analyze and Optimize. The poller reads it only
        /// after its status loop ends, to decide whether to fetch items and what OnFinished
        /// reports.
        /// </summary>
        private bool _cancelled;
        public event BootOptimizerProgressEventHandler OnProgress;
        public event BootOptimizerFinishedEventHandler OnFinished;
        public event BootOptimizerStartedEventHandler OnStarted;
        public event BootOptimizerDisplayNewItemEventHandler OnNewItemDetails;

        public override Type ServiceRegistrationType
        {
            get { return typeof(IBootOptimizerServiceCommunication); }
        }

        /// <summary>
        /// The registration name is handed to the base class; ModuleTray supplies
        /// "BootOptimizerServiceTray" here.
        /// </summary>
        public BootOptimizerService(string serviceRegistrationName) : base(serviceRegistrationName)
        {
        }

        public DefaultResponse Disconnect()
        {
            base.Disconnect();
            return new DefaultResponse();
        }

        public DefaultResponse Analyze(BootOptimizerStartAnalyzeArgs args)
        {
            _cancelled = false;

            var retVal = SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();

            // Polling starts only on an OK reply. Unlike Optimize, a Busy reply returns without
            // starting a poller.
            if (retVal.Response == EResponse.OK && _pollTask == null)
            {
                // GetCurrentMethod is evaluated here, before the lambda runs, so the task is named
                // after Analyze.
                _pollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    if (OnStarted != null)
                    {
                        OnStarted();
                    }

                    // Loops while each reply is Busy, sleeping 500 ms between polls; the first
                    // non-Busy reply ends the loop, whatever its value.
                    for (var statusResponse = GetStatus(); statusResponse.Response == EResponse.Busy; statusResponse = GetStatus())
                    {
                        if (OnProgress != null)
                        {
                            OnProgress(new BootOptimizerProgressEventArgs
                            {
                                Stage = statusResponse.Stage,
                                Progress = statusResponse.Progress
                            });
                        }

                        Thread.Sleep(500);
                    }

                    // Items are fetched only when Stop was not called, so a cancelled analysis
                    // raises OnFinished without OnNewItemDetails.
                    if (OnNewItemDetails != null && !_cancelled)
                    {
                        OnNewItemDetails(GetItems().Items);
                    }

                    if (OnFinished != null)
                    {
                        OnFinished(new BootOptimizerFinishedEventArgs { Cancelled = _cancelled });
                    }

                    // Cleared last so that a later Analyze or Optimize call can start a new
                    // poller.
                    _pollTask = null;
                }, null);
            }

            return retVal;
        }

        public DefaultResponse Optimize(BootOptimizerOptimizeArgs args)
        {
            _cancelled = false;

            var retVal = SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();

            // Unlike Analyze, a Busy reply still starts polling, so progress of an optimization
            // that is already running is followed.
            if ((retVal.Response == EResponse.OK || retVal.Response == EResponse.Busy) && _pollTask == null)
            {
                _pollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    if (OnStarted != null)
                    {
                        OnStarted();
                    }

                    var statusResponse = GetStatus();
                    // OptimizerProtected keeps the loop going just like Busy, and progress is
                    // reported for both.
                    while (statusResponse.Response == EResponse.Busy || statusResponse.Response == EResponse.OptimizerProtected)
                    {
                        if (OnProgress != null)
                        {
                            OnProgress(new BootOptimizerProgressEventArgs
                            {
                                Stage = statusResponse.Stage,
                                Progress = statusResponse.Progress
                            });
                        }

                        Thread.Sleep(500);
                        statusResponse = GetStatus();
                    }

                    if (OnFinished != null)
                    {
                        // True only when items were supplied and the last status stage is at least
                        // the stage just before EBootOptimizerStage.StartupItemsOptimized; an
                        // empty Items list always gives false.
                        OnFinished(new BootOptimizerFinishedEventArgs
                        {
                            Cancelled = _cancelled,
                            StartupItemsOptimized = args.Items.Any() && statusResponse.Stage >= EBootOptimizerStage.StartupItemsOptimized - 1
                        });
                    }

                    _pollTask = null;
                }, null);
            }

            return retVal;
        }

        public DefaultResponse Stop()
        {
            // Set before the request is sent, so a poller that finishes its loop afterwards
            // reports Cancelled.
            _cancelled = true;

            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public DefaultResponse StartAutorunDelayed(BootOptimizerStartDelayArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public DefaultResponse StartServicesDelayed()
        {
            // Answers Error locally without sending any request.
            return new DefaultResponse { Response = EResponse.Error };
        }

        public BootOptimizerHistoryResponse GetBootHistory(BootOptimizerGetHistoryArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<BootOptimizerHistoryResponse>();
        }

        public DefaultResponse Migrate(BootOptimizerMigrateArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public BootOptimizerCommandStatusResponse GetStatus()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<BootOptimizerCommandStatusResponse>();
        }

        public BootOptimizerDisplayItemResponse GetItems()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<BootOptimizerDisplayItemResponse>();
        }

        public DefaultResponse DeleteItemsFromDb(BootOptimizerDeleteArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }
    }
}
