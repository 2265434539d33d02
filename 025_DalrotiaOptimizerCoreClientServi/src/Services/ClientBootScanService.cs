/*
 * Starts a boot scan on the host and, if it answers Success, runs a background task that polls
 * status every 500 ms and raises started, progress and finished events. No lock guards _pollTask,
 * so a second Analyze while a task is live starts nothing. The field is cleared at the end of the
 * loop body and again by a continuation that checks it still holds the same task.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientBootScanService : ClientBaseService, IBootScanServiceClient
    {
        /// <summary>
        /// Non-null while a poll task is live; blocks a second task from starting.
        /// </summary>
        private Task _pollTask;
        /// <summary>
        /// Set by Cancel, reset by an accepted Analyze, and passed to OnFinished.
        /// </summary>
        private bool _cancelled;

        protected override Type HostServiceType
        {
            get { return typeof (IBootScanServiceHost); }
        }

        public DefaultResponse Analyze(BootScanAnalyzeArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, System.Reflection.MethodInfo.GetCurrentMethod());

            if (response.Response == EResponse.Success)
            {
                _cancelled = false;

                if (_pollTask == null)
                {
                    // Kept in a local so the continuation can compare the field against this exact
                    // task.
                    Task pollTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                    {
                        if (OnStarted != null)
                        {
                            OnStarted();
                        }

                        var status = GetStatus();

                        // The scan counts as running while the host answers DataManipulated or Running
                        // (030's answer while it scans); any other status, including an error, ends polling.
                        while (status.Response == EResponse.DataManipulated || status.Response == EResponse.Running)
                        {
                            if (OnProgress != null)
                            {
                                // Receives the host's status response as-is, not a copy.
                                OnProgress(status);
                            }

                            Thread.Sleep(500);

                            status = GetStatus();
                        }

                        if (OnFinished != null)
                        {
                            OnFinished(_cancelled);
                        }

                        _pollTask = null;
                    }, null);
                    // Assigned only after Start returns.
                    _pollTask = pollTask;
                    // Clears the field only if it still holds this task. This covers a body that
                    // threw, or one that finished before the assignment above, without clearing a
                    // newer task.
                    pollTask.ContinueWith(t => Interlocked.CompareExchange(ref _pollTask, null, pollTask));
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

        public BootScanGetStatusResponse GetStatus()
        {
            return SendRequest<BootScanGetStatusResponse>(MethodInfo.GetCurrentMethod());
        }

        public event BootScanStartedEventHandler OnStarted;
        public event BootScanFinishedEventHandler OnFinished;
        public event BootScanProgressEventHandler OnProgress;
    }
}
