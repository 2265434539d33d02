/*
 * Shared client logic for the host's scanners: each subclass names the host registration, and this
 * class forwards scan requests to it and turns the host's statistics into progress events. A
 * successful StartScan, or a GetStatus that finds a scan running, starts one background poller.
 * The poller reads statistics every 750 ms and raises OnProgress while the host reports
 * ScanRunning. It raises OnNewState with ScanFinished when the scan stops or polling fails.
 * _pollTask holds the poller while it runs and is reset to null at the end, so a later scan can
 * start a new one.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

#pragma warning disable 1591
#pragma warning disable 67

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public abstract class ScannerServiceBase : ClientBaseService, IScannerServiceClient, IScannerServiceEvents
    {
        private const LogModule LogModules = LogModule.ServicesScanner;
        protected override Type HostServiceType { get { return (typeof(IScannerServiceHost)); } }
        private Task _pollTask = null;

        /// <summary>
        /// Does nothing while a poller exists. The first OnProgress is raised from the initial
        /// statistics before any sleep. If the host already reports something other than
        /// ScanRunning, ScanFinished is raised at once with no progress event.
        /// </summary>
        private void StartPollTask()
        {
            if (null == _pollTask)
            {
                _pollTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name,
                    () =>
                    {
                        Log.Verbose(LogModules, "StartScan " + HostServiceRegistrationName + ": Starting poll thread");
                        var stats = GetStatistics();
                        while (EResponse.ScanRunning == stats.Response)
                        {
                            if (null != OnProgress)
                            {
                                OnProgress(this,
                                    new ScannerProgressEventArgs()
                                    {
                                        TotalCount = stats.TotalFoundItems,
                                        SelectedCount = stats.CheckedFoundItems,
                                        TotalSize = stats.TotalFoundSize,
                                        SelectedSize = stats.CheckedFoundSize
                                    });
                            }

                            Thread.Sleep(750);
                            stats = GetStatistics();
                        }

                        if (null != OnNewState) { OnNewState(this, EResponse.ScanFinished); }
                        _pollTask = null;
                    }
                    , (exception) =>
                    {
                        Log.Error(LogModules, HostServiceRegistrationName + " polling error: " + exception.Message);
                        if (null != OnNewState) { OnNewState(this, EResponse.ScanFinished); }
                        _pollTask = null;
                    });
            }
        }

        /// <summary>
        /// AlreadyStarted also attaches a poller but does not raise ScanRunning again. Any other
        /// response is returned without polling. Only the Response value is copied into the
        /// returned object.
        /// </summary>
        public DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            Log.Info(LogModules, "StartScan " + HostServiceRegistrationName);
            var response = SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());

            // Response can be success or already running
            if (EResponse.Success == response.Response || EResponse.AlreadyStarted == response.Response)
            {
                if (EResponse.Success == response.Response && null != OnNewState) { OnNewState(this, EResponse.ScanRunning); }
                StartPollTask();
            }

            return new DefaultResponse() { Response = response.Response };
        }


        /// <summary>
        /// Always succeeds without contacting the host.
        /// </summary>
        public DefaultResponse ScanCanBeStarted(ScannerStartScanArgs args)
        {
            return new DefaultResponse { Response = EResponse.Success };
        }

        public DefaultResponse CancelScan()
        {
            Log.Info(LogModules, "CancelScan " + HostServiceRegistrationName);
            return (SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod()));
        }

        public DefaultResponse GetStatus()
        {
            var response = SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
            // Lets a client that connects during a running scan receive progress events by
            // attaching the poller.
            if (EResponse.ScanRunning == response.Response) { StartPollTask(); }
            return response;
        }

        public ScannerStatisticsResponse GetStatistics()
        {
            return (SendRequest<ScannerStatisticsResponse>(MethodInfo.GetCurrentMethod()));
        }

        public event ScannerProgressEventHandler OnProgress;
        public event ScannerNewStateEventHandler OnNewState;

    }
}
