/*
 * Client proxy for boot optimization. After an Optimize request returns Success or InProgress, it
 * runs a single background loop that polls host status every 500 ms and raises started, progress
 * and finished events. _pollTask and _repoll are shared between caller threads and the loop, so
 * _pollLock guards them. An Optimize call made while the loop runs sets _repoll instead of
 * starting a second loop. The loop clears _pollTask when it ends, and also when a status request
 * throws.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    /// <summary>
    /// Client proxy for boot optimization; Optimize starts a background poll that reports progress
    /// until the host leaves the busy and canceling states.
    /// </summary>
    public class ClientBootApplyService : ClientBaseService, IBootApplyServiceClient
    {
        private System.Threading.Tasks.Task _pollTask;
        /// <summary>
        /// Set by Cancel and reset by each accepted Optimize. It is read once, when the loop
        /// finishes, to report whether the run was cancelled.
        /// </summary>
        private bool _cancelled;
        private readonly object _pollLock = new object();
        /// <summary>
        /// Forces KeepPolling to return true once, so a loop about to stop polls again and picks up
        /// the newly requested run.
        /// </summary>
        private bool _repoll;

        protected override Type HostServiceType
        {
            get { return typeof(IBootApplyServiceHost); }
        }

        public DefaultResponse Optimize(BootApplyOptimizeArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Any other response starts no polling and is returned to the caller unchanged.
            if (response.Response == EResponse.Success || response.Response == EResponse.InProgress)
            {
                _cancelled = false;

                lock (_pollLock)
                if (_pollTask == null)
                {
                    _pollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                    {
                        OnStarted?.Invoke();

                        var status = PollStatus();
                        // Canceling keeps the loop alive, so polling continues every 500 ms
                        // until the host reports another state and no later Optimize reused this loop.
                        while (KeepPolling(status))
                        {
                            OnProgress?.Invoke(new BootOptimizerCommandStatusResponse { Stage = status.Stage, Progress = status.Progress });
                            Thread.Sleep(500);
                            status = PollStatus();
                        }

                        // Success requires a non-empty item list and a final stage of at least
                        // Done. For example, an empty item list always reports false here.
                        OnFinished?.Invoke(args.Items.Any() && status.Stage >= EStage.Done, _cancelled);
                    }, null);
                }
                else
                {
                    _repoll = true;
                }
            }

            return response;
        }

        public DefaultResponse Cancel()
        {
            // Flagged before the request so that a loop ending after cancellation reports
            // cancelled as true.
            _cancelled = true;

            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public BootOptimizerCommandStatusResponse GetStatus()
        {
            return SendRequest<BootOptimizerCommandStatusResponse>(MethodBase.GetCurrentMethod());
        }

        private BootOptimizerCommandStatusResponse PollStatus()
        {
            try
            {
                return GetStatus();
            }
            catch
            {
                // Reset before rethrowing so the failed loop does not stop a later Optimize from
                // starting a fresh one.
                lock (_pollLock)
                {
                    _pollTask = null;
                    _repoll = false;
                }

                throw;
            }
        }

        private bool KeepPolling(BootOptimizerCommandStatusResponse status)
        {
            lock (_pollLock)
            {
                // Busy and Canceling keep polling. Otherwise _repoll is consumed for exactly one
                // extra round.
                if (status.Response == EResponse.Busy || status.Response == EResponse.Canceling || _repoll)
                {
                    _repoll = false;
                    return true;
                }

                // Cleared here so a later Optimize can start a new poll loop.
                _pollTask = null;
                return false;
            }
        }

        public event BootApplyStartedEventHandler OnStarted;
        public event BootApplyProgressEventHandler OnProgress;
        public event BootApplyFinishedEventHandler OnFinished;
    }
}
