/*
 * Shared client for the scanner host services. A scan is started on the host, and then a single
 * background poll task reads statistics every 750 ms while the host reports Processing. Each
 * reading becomes an OnProgress event, and the end of polling becomes OnNewState(Finished). Both
 * StartScan and GetStatus start polling, so a client that attaches to a scan already running still
 * gets progress. The four subclasses differ only in the registration name they supply, which also
 * appears in log lines.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public abstract class ScannerServiceBase : ClientBaseService, IScannerServiceClient
    {
        private const LogModule LogModules = LogModule.GenericDebug;

        protected override Type HostServiceType
        {
            get { return typeof (IScannerServiceHost); }
        }

        /// <summary>
        /// Holds the running poll task. Null means no poll is running, and the task clears it
        /// itself on exit so a later scan can start a new one.
        /// </summary>
        private System.Threading.Tasks.Task _pollTask;

        private void StartPollTask()
        {
            // When a poll is already running, a further StartScan or GetStatus reuses it instead
            // of starting a second loop.
            if (_pollTask == null)
            {
                _pollTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    Log.Verbose(LogModule.GenericDebug,"StartScan " + HostServiceRegistrationName  + ": Starting poll thread");

                    var statisticsResponse = GetStatistics();
                    // The loop ends on any response other than Processing, including a failure, so
                    // a failed scan still reports Finished below.
                    while (statisticsResponse.Response == EResponse.Processing)
                    {
                        if (OnProgress != null)
                        {
                            OnProgress(this, new ScannerProgressEventArgs
                            {
                                TotalCount = statisticsResponse.TotalFoundItems,
                                SelectedCount = statisticsResponse.CheckedFoundItems,
                                TotalSize = statisticsResponse.TotalFoundSize,
                                SelectedSize = statisticsResponse.CheckedFoundSize
                            });
                        }
                        // The 750 ms pause sets the rate of progress events and of statistics
                        // requests to the host.
                        Thread.Sleep(750);
                        statisticsResponse = GetStatistics();
                    }

                    if (OnNewState != null)
                    {
                        // Finished is sent whatever the final statistics response was.
                        OnNewState(this, EResponse.Finished);
                    }

                    _pollTask = null;

                }, (exception) =>
                {
                    // An exception while polling also ends with Finished and clears the task, so
                    // state listeners get the same end signal either way.
                    Log.Error(LogModule.GenericDebug, HostServiceRegistrationName + " polling error: " + exception.Message);
                    
                    if (OnNewState != null)
                    {
                        OnNewState(this, EResponse.Finished);
                    }

                    _pollTask = null;

                });
            }
        }

        public DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            Log.Info(LogModule.GenericDebug,"StartScan " + HostServiceRegistrationName);

            var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

            // ScanRequiersConfirmation also starts polling but skips the Processing notification,
            // which is raised only for Success.
            if (response.Response == EResponse.Success || response.Response == EResponse.ScanRequiersConfirmation)
            {
                if (response.Response == EResponse.Success)
                {
                    if (OnNewState != null)
                    {
                        OnNewState(this, EResponse.Processing);
                    }
                }

                StartPollTask();
            }

            // A fresh DefaultResponse copies only the Response value from the host's answer.
            return new DefaultResponse
            {
                Response = response.Response
            };
        }

        public DefaultResponse ScanCanBeStarted(ScannerStartScanArgs args)
        {
            // Answers Success locally, without a host request.
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        public DefaultResponse CancelScan()
        {
            Log.Info(LogModule.GenericDebug,"CancelScan " + HostServiceRegistrationName);

            return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse GetStatus()
        {
            var response = SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
            // Processing from the host means a scan is running, so polling is started to resume
            // progress events.
            if (response.Response == EResponse.Processing)
            {
                StartPollTask();
            }
            return response;
        }

        public ScannerStatisticsResponse GetStatistics()
        {
            var response = SendRequest<ScannerStatisticsResponse>(MethodInfo.GetCurrentMethod());
            return response;
        }

        #region IScannerService Events

        public event ScannerProgressEventHandler OnProgress;
        public event ScannerNewStateEventHandler OnNewState;

        #endregion IScannerService Events
    }

    /// <summary>
    /// Each subclass only supplies its registration name; all scanning behaviour comes from the
    /// base class.
    /// </summary>
    public class JunkScannerService : ScannerServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get { return "Junk";}
        }
    }

    public class RegistryScannerService : ScannerServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get { return "Registry"; }
        }
    }

    public class PrivacyScannerService : ScannerServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get { return "Privacy"; }
        }
    }

    public class DefragScannerService : ScannerServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get { return "Defrag"; }
        }
    }
}
