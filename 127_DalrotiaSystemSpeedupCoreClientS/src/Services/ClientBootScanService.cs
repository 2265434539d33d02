/*
 * Forwards boot-analysis requests to a host service through SendRequest and, once Analyze is
 * accepted, runs one background loop that turns GetStatus replies into events. The _pollTask field
 * keeps a repeated Analyze from starting a second loop while one runs. The _cancelled field is
 * cleared by a successful Analyze and set by Cancel, so OnFinished reports whether Cancel was
 * called after the last successful start.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    /// <summary>
    /// Proxy for boot analysis. It raises OnStarted, then OnProgress about every 500 ms while the
    /// host is Running, then OnFinished with whether Cancel was called.
    /// </summary>
    public class ClientBootScanService : ClientBaseService, IBootScanServiceClient
    {
        // FIELDS:
        private Task _pollTask;
        /// <summary>
        /// Cancel writes this on the caller's thread, and the poll task reads it once the loop
        /// ends.
        /// </summary>
        private bool _cancelled;


        // PROPERTIES:
        protected override Type HostServiceType => typeof(IBootScanServiceHost);


        // METHODS:
        public DefaultResponse Analyze(BootScanAnalyzeArgs args)
        {
            // GetCurrentMethod hands SendRequest this method's reflection info, which ties the
            // request to Analyze.
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            if (response.Response == EResponse.Success)
            {
                _cancelled = false;

                // While a loop is already polling, a repeated Analyze still sends its request and
                // resets _cancelled, but it adds no second loop.
                if (_pollTask == null)
                {
                    Task pollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                    {
                        OnStarted?.Invoke();

                        var progress = GetStatus();
                        // Unlike the empty-file finder, every Running reply raises an event, even
                        // when the progress has not changed.
                        while (progress.Response == EResponse.Running)
                        {
                            OnProgress?.Invoke(progress);
                            Thread.Sleep(500);
                            progress = GetStatus();
                        }

                        OnFinished?.Invoke(_cancelled);
                        _pollTask = null;
                    });
                    _pollTask = pollTask;
                    // Clears the field when the task ends, even through an exception, but only if
                    // the field still holds this task, so a newer loop's task is not wiped.
                    pollTask.ContinueWith(t => Interlocked.CompareExchange(ref _pollTask, null, pollTask));
                }
            }
            return response;
        }

        public DefaultResponse Cancel()
        {
            _cancelled = true;
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public BootScanGetStatusResponse GetStatus()
        {
            return SendRequest<BootScanGetStatusResponse>(MethodBase.GetCurrentMethod());
        }


        // EVENTS:
        public event BootScanStartedEventHandler OnStarted;
        public event BootScanFinishedEventHandler OnFinished;
        public event BootScanProgressEventHandler OnProgress;
    }
}
