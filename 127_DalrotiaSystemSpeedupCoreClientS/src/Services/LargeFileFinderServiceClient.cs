/*
 * Forwards large-file scan, clean, cancel and result queries to the large-file host service
 * through SendRequest, and turns the host's polled status into client events. A successful
 * StartScan or StartClean launches one background task that stays in QueryProgress until the host
 * leaves ScanResultPending. That task raises OnLargeFileFinderProgress for each rise in progress
 * and once for the final state. A successful Cancel launches a task that polls QueryCancelStatus
 * until Cancelled, then raises OnLargeFileFinderCancelled. All these tasks share _queryTask, which
 * the start methods test for null and each task resets to null on completion.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    using System;
    using System.Reflection;
    using System.Threading;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;

    public class LargeFileFinderServiceClient : ClientBaseService, ILargeFileFinderServiceClient, ILargeFileFinderServiceBase, IFileFinderService
    {
        /// <summary>
        /// Null when no poller is running; a non-null value makes StartScan and StartClean skip
        /// starting a second poller, though the host request is still sent.
        /// </summary>
        private System.Threading.Tasks.Task _queryTask;

        public event LargeFileFinderProgressEventHandler OnLargeFileFinderProgress;

        public event LargeFileFinderCancelledEventHandler OnLargeFileFinderCancelled;

        protected override Type HostServiceType => typeof(ILargeFileFinderServiceHost);

        public DefaultResponse StartScan(LargeFileFinderStartScanArgs args)
        {
            DefaultResponse response = base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Polling begins only after the host returns Success and no poller is active;
            // otherwise the host response is returned unchanged.
            if (response.Response == EResponse.Success && _queryTask == null)
            {
                // The task name is StartScan's own, since GetCurrentMethod runs before the lambda.
                // After QueryProgress returns the non-pending response, that response is raised
                // once more as progress so listeners learn the operation ended, and then the field
                // is cleared.
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    LargeFileFinderProgressResponse queryResponse = QueryProgress();

                    OnLargeFileFinderProgress?.Invoke(queryResponse);
                    
                    _queryTask = null;
                }, null);
            }

            return response;
        }

        public DefaultResponse StartClean(LargeFileFinderStartCleanArgs args)
        {
            DefaultResponse response = base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Same guard as StartScan, so a clean begun while any poller is active gets no poller
            // of its own.
            if (response.Response == EResponse.Success && _queryTask == null)
            {
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    LargeFileFinderProgressResponse queryResponse = QueryProgress();

                    OnLargeFileFinderProgress?.Invoke(queryResponse);
                    
                    _queryTask = null;
                }, null);
            }

            return response;
        }

        public DefaultResponse Cancel()
        {
            DefaultResponse response = base.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            // Starts the cancel watcher regardless of _queryTask and overwrites the field.
            if (response.Response == EResponse.Success)
            {
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    // The loop begins at Success, so QueryCancelStatus is called at least once;
                    // polling repeats every 250 ms until the host answers Cancelled.
                    while (response.Response != EResponse.Cancelled)
                    {
                        response = QueryCancelStatus();

                        Thread.Sleep(250);
                    }

                    OnLargeFileFinderCancelled?.Invoke(new DefaultResponse { Response = EResponse.Cancelled });

                    _queryTask = null;
                }, null);
            }

            return response;
        }

        public FetchLargeItemInfosResponse FetchLargeItemInfos(FetchLargeItemInfosArgs args)
        {
            return base.SendRequest<FetchLargeItemInfosResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse QueryCancelStatus()
        {
            return base.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Synchronous poll loop with a fixed 250 ms interval. It keeps the highest Progress seen,
        /// starting at 0.0, and raises OnLargeFileFinderProgress only on an increase, so a host
        /// sequence of 0.2, 0.2, 0.6 yields two events. It returns the first response that is not
        /// ScanResultPending, whatever its Response value.
        /// </summary>
        public LargeFileFinderProgressResponse QueryProgress()
        {
            double Pollrate = 250;

            double currentProgress = 0.0;
            LargeFileFinderProgressResponse response = base.SendRequest<LargeFileFinderProgressResponse>(MethodBase.GetCurrentMethod());
            while (response.Response == EResponse.ScanResultPending)
            {
                if (response.Progress > currentProgress)
                {
                    currentProgress = response.Progress;
                    OnLargeFileFinderProgress?.Invoke(response);
                }

                Thread.Sleep((int)Pollrate);
				
                response = base.SendRequest<LargeFileFinderProgressResponse>(MethodBase.GetCurrentMethod());
            }
			
            return response;
        }

        public LargeFileFinderScanResultResponse QueryScanResult()
        {
            return base.SendRequest<LargeFileFinderScanResultResponse>(MethodBase.GetCurrentMethod());
        }

        public LargeFileFinderCleanResultResponse QueryCleanResult()
        {
            return base.SendRequest<LargeFileFinderCleanResultResponse>(MethodBase.GetCurrentMethod());
        }

        public FileFinderUserPathSelectionResponse GetUserPathSelection()
        {
            return base.SendRequest<FileFinderUserPathSelectionResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args)
        {
            return base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
