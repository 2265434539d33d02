/*
 * Client for an empty-file search run by a host service. On Success, StartScan and StartClean
 * start one background task that polls QueryProgress until the host stops answering Busy, raising
 * a progress event for each rise and one more with the final reply. On Success, Cancel starts a
 * task that polls QueryCancelStatus every 250 ms until the host answers Cancelled, then raises the
 * cancelled event. All three share _queryTask: while a task runs, StartScan and StartClean send
 * their request but add no task, whereas Cancel assigns the field without checking it.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class EmptyFileFinderServiceClient : ClientBaseService, IEmptyFileFinderServiceClient
    {
        /// <summary>
        /// Set when a background poll begins and cleared by that task at its end, and a null value
        /// lets the next StartScan or StartClean start polling.
        /// </summary>
        private Task _queryTask;

        public event EmptyFileFinderProgressEventHandler OnEmptyFileFinderProgress;
        public event EmptyFileFinderCancelledEventHandler OnEmptyFileFinderCancelled;

        protected override Type HostServiceType => typeof(IEmptyFileFinderServiceHost);

        public DefaultResponse StartScan(EmptyFileFinderStartScanArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            if (response.Response == EResponse.Success && _queryTask == null)
            {
                _queryTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    var progress = QueryProgress();
                    // Raises the non-Busy reply from QueryProgress as a progress event too, so
                    // listeners see the end state.
                    OnEmptyFileFinderProgress?.Invoke(progress);
                    _queryTask = null;
                });
            }
            return response;
        }

        public DefaultResponse StartClean(EmptyFileFinderStartCleanArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            if (response.Response == EResponse.Success && _queryTask == null)
            {
                _queryTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    var progress = QueryProgress();
                    OnEmptyFileFinderProgress?.Invoke(progress);
                    _queryTask = null;
                });
            }
            return response;
        }

        public DefaultResponse Cancel()
        {
            var response = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
            if (response.Response == EResponse.Success)
            {
                _queryTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // The first check uses the Cancel reply, which is Success, so at least one
                    // QueryCancelStatus call is always made.
                    while(response.Response != EResponse.Cancelled)
                    {
                        response = QueryCancelStatus();
                        Thread.Sleep(250);
                    }

                    OnEmptyFileFinderCancelled?.Invoke(new DefaultResponse { Response = EResponse.Cancelled });
                    _queryTask = null;
                });
            }

            return response;
        }

        public FetchEmptyItemInfosResponse FetchEmptyItemInfos(FetchEmptyItemInfosArgs args)
        {
            return SendRequest<FetchEmptyItemInfosResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse QueryCancelStatus()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public EmptyFileFinderProgressResponse QueryProgress()
        {
            // Keeps the highest progress seen so repeated or lower values raise no event; for
            // example, replies 0.2, 0.2, 0.5 raise events for 0.2 and 0.5 only, and a first Busy
            // reply of 0 raises none.
            double maxProgress = 0.0d;
            var progress = SendRequest<EmptyFileFinderProgressResponse>(MethodBase.GetCurrentMethod());
            while (progress.Response == EResponse.Busy)
            {
                if (progress.Progress > maxProgress)
                {
                    maxProgress = progress.Progress;
                    OnEmptyFileFinderProgress?.Invoke(progress);
                }

                Thread.Sleep(250);
                progress = SendRequest<EmptyFileFinderProgressResponse>(MethodBase.GetCurrentMethod());
            }
            // Returns the first non-Busy reply, so a call made while the host is not busy returns
            // at once without raising an event.
            return progress;
        }

        public EmptyFileFinderScanResultResponse QueryScanResult()
        {
            return SendRequest<EmptyFileFinderScanResultResponse>(MethodBase.GetCurrentMethod());
        }

        public EmptyFileFinderCleanResultResponse QueryCleanResult()
        {
            return SendRequest<EmptyFileFinderCleanResultResponse>(MethodBase.GetCurrentMethod());
        }

        public FileFinderUserPathSelectionResponse GetUserPathSelection()
        {
            return SendRequest<FileFinderUserPathSelectionResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
