/*
 * Sends boot-apply requests to a host service. After Optimize is accepted, it runs one background
 * loop that polls the host's status every 500 ms and raises the started, progress and finished
 * events. _pollLock guards _pollTask and _repoll. While a loop is running, a later Optimize sets
 * _repoll instead of starting a second loop. The loop clears _pollTask itself when it stops,
 * either in KeepPolling or when a status request throws, so the next Optimize can start a fresh
 * loop.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientBootApplyService : ClientBaseService, IBootApplyServiceClient
    {
        /// <summary>
        /// Non-null while a poll loop runs; read and written only under _pollLock.
        /// </summary>
        private Task _pollTask;
        /// <summary>
        /// Set by Cancel, reset by each accepted Optimize, and passed to OnFinished as its second
        /// argument.
        /// </summary>
        private bool _cancelled;
        private readonly object _pollLock = new object();
        /// <summary>
        /// Set when Optimize is called while a loop already runs. KeepPolling consumes it to force
        /// at least one more poll round.
        /// </summary>
        private bool _repoll;

        protected override Type HostServiceType
        {
            get { return typeof (IBootApplyServiceHost); }
        }

        public DefaultResponse Optimize(BootApplyOptimizeArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodInfo.GetCurrentMethod());

            // Only Success or DataManipulated starts or extends polling; any other response is
            // returned without raising events.
            if (response.Response == EResponse.Success || response.Response == EResponse.DataManipulated)
            {
                // Reset here so a Cancel from an earlier run does not mark this run as cancelled.
                _cancelled = false;

                lock (_pollLock)
                if (_pollTask == null)
                {
                    // The task is named after Optimize. The lambda captures this call's args, so
                    // OnFinished reports on the items of the call that started the loop, not on
                    // those of later calls that only set _repoll.
                    _pollTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                    {
                        if (OnStarted != null)
                        {
                            OnStarted();
                        }

                        // If this throws, PollStatus has already reset the loop state; the
                        // exception leaves the task and OnFinished is not raised.
                        var status = PollStatus();

                        // Polling continues while the host reports Processing or DataManipulated, or a
                        // later Optimize reused this loop; otherwise the loop ends and raises OnFinished.
                        while (KeepPolling(status))
                        {
                            if (OnProgress != null)
                            {
                                OnProgress(new BootOptimizerCommandStatusResponse
                                {
                                    Stage = status.Stage,
                                    Progress = status.Progress
                                });
                            }

                            Thread.Sleep(500);

                            status = PollStatus();
                        }

                        if (OnFinished != null)
                        {
                            // Finished-with-changes is true only when items were supplied and the
                            // host reached the items-optimization stage or later; an empty item list always
                            // reports false.
                            OnFinished(args.Items.Any() && status.Stage >= BootOptimizationStage.StartupOptimization, _cancelled);
                        }

                    }, null);
                }
                else
                {
                    // For example, if the host already reports Success, the running loop still
                    // raises one more progress event, sleeps, and polls again before finishing.
                    _repoll = true;
                }
            }

            return response;
        }

        public DefaultResponse Cancel()
        {
            // The flag is set before the request, so it is set whatever the host answers.
            _cancelled = true;

            return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
        }

        public BootOptimizerCommandStatusResponse GetStatus()
        {
            return SendRequest<BootOptimizerCommandStatusResponse>(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// On failure, clears the loop state under the lock before rethrowing, so a later Optimize
        /// is not blocked by a dead task.
        /// </summary>
        private BootOptimizerCommandStatusResponse PollStatus()
        {
            try
            {
                return GetStatus();
            }
            catch
            {
                lock (_pollLock)
                {
                    _pollTask = null;
                    _repoll = false;
                }

                throw;
            }
        }

        /// <summary>
        /// Example: status Success with _repoll true returns true and clears the flag. The next
        /// Success with _repoll false clears _pollTask and returns false.
        /// </summary>
        private bool KeepPolling(BootOptimizerCommandStatusResponse status)
        {
            lock (_pollLock)
            {
                if (status.Response == EResponse.DataManipulated || status.Response == EResponse.Processing || _repoll)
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
