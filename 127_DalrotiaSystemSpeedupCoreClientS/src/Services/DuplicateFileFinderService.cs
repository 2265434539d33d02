/*
 * Client-side proxy for duplicate-file scan, clean, cancel and query calls, which it forwards to a
 * host service through the base class's SendRequest, passing the current method's MethodBase and
 * any arguments. When the host answers Success to a scan or clean, a background task polls
 * progress until the host stops reporting ScanResultPending, raising OnDuplicateFileFinderProgress
 * along the way and once more at the end. Cancel polls the cancel status in the same way until the
 * host reports Cancelled, then raises OnDuplicateFileFinderCancelled. These background tasks share
 * _queryTask: the start methods launch a poller only when it is null, and every task clears it
 * when done.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    using System;
    using System.Reflection;
    using System.Threading;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;

    public class DuplicateFileFinderService : ClientBaseService, IDuplicateFileFinderServiceClient, IDuplicateFileFinderServiceBase, IFileFinderService
    {
        /// <summary>
        /// Holds the running background poller, or null when none runs; StartScan and StartClean
        /// check it so that a second start while polling does not spawn another poller.
        /// </summary>
        private System.Threading.Tasks.Task _queryTask;

        public event DuplicateFileFinderProgressEventHandler OnDuplicateFileFinderProgress;

        public event DuplivateFileFinderCancelledEventHandler OnDuplicateFileFinderCancelled;
        
        protected override Type HostServiceType => typeof(IDuplicateFileFinderServiceHost);

        public DefaultResponse StartScan(DuplicateFileFinderStartScanArgs args)
        {
            DefaultResponse response = base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // The poller starts only if the host accepted the request; on any other Response the
            // caller just gets that response back and no events fire.
            if (response.Response == EResponse.Success && _queryTask == null)
            {
                // The task name comes from GetCurrentMethod, evaluated here outside the lambda, so
                // it is StartScan's name. The task blocks in QueryProgress, raises the progress
                // event once more with the final, no-longer-pending response so subscribers see
                // completion, and then clears _queryTask so the next start can poll again.
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    DuplicateFileFinderProgressResponse queryResponse = QueryProgress();

                    OnDuplicateFileFinderProgress?.Invoke(queryResponse);

                    _queryTask = null;
                }, null);
            }

            return response;
        }

        /// <summary>
        /// Same flow as StartScan: the host request goes first, then a single progress poller
        /// starts if the host answered Success and none is running.
        /// </summary>
        public DefaultResponse StartClean(DuplicateFileFinderStartCleanArgs args)
        {
            DefaultResponse response = base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            if (response.Response == EResponse.Success && _queryTask == null)
            {
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    DuplicateFileFinderProgressResponse queryResponse = QueryProgress();

                    OnDuplicateFileFinderProgress?.Invoke(queryResponse);

                    _queryTask = null;
                }, null);
            }

            return response;
        }

        public DefaultResponse Cancel()
        {
            DefaultResponse response = base.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            // Unlike the start methods, this starts its watcher without checking _queryTask and
            // replaces whatever the field holds.
            if (response.Response == EResponse.Success)
            {
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    // response starts as Success, so the loop always queries at least once; it
                    // asks the host every 250 ms and ends when the host reports Cancelled.
                    while (response.Response != EResponse.Cancelled)
                    {
                        response = QueryCancelStatus();

                        Thread.Sleep(250);
                    }

                    OnDuplicateFileFinderCancelled?.Invoke(new DefaultResponse { Response = EResponse.Cancelled });

                    _queryTask = null;
                }, null);
            }

            return response;
        }

        /// <summary>
        /// This and the methods below are one-call forwards: each returns whatever SendRequest
        /// yields for the method and its args, with no local checks.
        /// </summary>
        public FetchDuplicateItemInfosResponse FetchDuplicateItemInfos(FetchDuplicateItemInfosArgs args)
        {
            return base.SendRequest<FetchDuplicateItemInfosResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse QueryCancelStatus()
        {
            return base.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Blocks the calling thread, polling every 250 ms while the host answers
        /// ScanResultPending, and returns the first response in any other state. Events fire only
        /// when Progress rises above the highest value seen so far, starting from 0.0; reports of
        /// 0.0, 0.3, 0.3 and 0.5 give events at 0.3 and 0.5 only. The returned final response
        /// raises no event here, because the start tasks raise it.
        /// </summary>
        public DuplicateFileFinderProgressResponse QueryProgress()
        {
            double Pollrate = 250;

            double currentProgress = 0.0;
            DuplicateFileFinderProgressResponse response = base.SendRequest<DuplicateFileFinderProgressResponse>(MethodBase.GetCurrentMethod());
            while (response.Response == EResponse.ScanResultPending)
            {
                if (response.Progress > currentProgress)
                {
                    currentProgress = response.Progress;
                    OnDuplicateFileFinderProgress?.Invoke(response);
                }

                Thread.Sleep((int)Pollrate);

                response = base.SendRequest<DuplicateFileFinderProgressResponse>(MethodBase.GetCurrentMethod());
            }

            return response;
        }

        public DuplicateFileFinderScanResultResponse QueryScanResult()
        {
            return base.SendRequest<DuplicateFileFinderScanResultResponse>(MethodBase.GetCurrentMethod());
        }

        public DuplicateFileFinderCleanResultResponse QueryCleanResult()
        {
            return base.SendRequest<DuplicateFileFinderCleanResultResponse>(MethodBase.GetCurrentMethod());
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
