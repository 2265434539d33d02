/*
 * Client proxy for a file search host. Load and Search send their request, and if it succeeds and
 * no loop of that kind is running, they start a background task that polls the host every 250 ms
 * until it stops reporting InProgress. Progress events fire only when the reported value rises.
 * The task then raises the same event once more with the final response and clears its task field.
 * _loadTask and _searchTask are the only guard against duplicate loops, and each is reset from
 * inside its own task body.
 */
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class FileSearchServiceClient : ClientBaseService, IFileSearchServiceClient
    {
        public event FileSearchProgressEventHandler OnLoadProgress;
        public event FileSearchEventHandler OnFileSearchProgress;
        /// <summary>
        /// Non-null while a load poll loop runs. A Load made during that time still sends its
        /// request but relies on the existing loop for events.
        /// </summary>
        private System.Threading.Tasks.Task _loadTask;
        private System.Threading.Tasks.Task _searchTask;

        protected override Type HostServiceType
        {
            get { return typeof(IFileSearchServiceHost); }
        }

        public DefaultResponse Load(FileSearchLoadArgs args)
        {
            var result = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            if (result.Response == EResponse.Success && _loadTask == null)
            {
                _loadTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    var response = QueryLoadProgress();

                    // Raised even when the final response repeats the last progress value, so
                    // handlers see the terminal Response.
                    OnLoadProgress?.Invoke(response);

                    _loadTask = null;
                }, null);
            }

            return result;
        }

        public DefaultResponse Unload()
        {
            return SendRequest<FileFinderUserPathSelectionResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse Search(FileSearchSearchArgs args)
        {
            Log.Verbose(LogModule.FileSearch, $"Search {args.FolderPattern} {args.FilePattern}");

            var result = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            if (result.Response == EResponse.Success && _searchTask == null)
            {
                Log.Verbose(LogModule.FileSearch, $"Search task...");

                _searchTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    var response = QuerySearchProgress();

                    OnFileSearchProgress?.Invoke(response);
                    _searchTask = null;
                }, null);
            }

            Log.Verbose(LogModule.FileSearch, $"Search {result.Response}");

            return result;
        }

        /// <summary>
        /// Polls until the response is anything but InProgress, including errors, and returns that
        /// last response. Events fire only on a strict rise over the previous value, starting from
        /// 0. For example, readings of 0, 0.3, 0.3 and 0.7 raise two events, at 0.3 and 0.7.
        /// </summary>
        public FileSearchLoadProgressResponse QueryLoadProgress()
        {
            var currentProgress = 0d;
            var response = SendRequest<FileSearchLoadProgressResponse>(MethodBase.GetCurrentMethod());

            while (response.Response == EResponse.InProgress)
            {
                if (response.Progress > currentProgress)
                {
                    currentProgress = response.Progress;

                    OnLoadProgress?.Invoke(response);
                }

                Thread.Sleep(250);

                response = SendRequest<FileSearchLoadProgressResponse>(MethodBase.GetCurrentMethod());
            }

            return response;
        }

        /// <summary>
        /// Applies the same polling rule as QueryLoadProgress to scan progress. When called
        /// directly, it also raises OnFileSearchProgress on each increase.
        /// </summary>
        public FileSearchScanProgressResponse QuerySearchProgress()
        {
            Log.Verbose(LogModule.FileSearch, $"QuerySearchProgress...");

            var currentProgress = 0d;
            var response = SendRequest<FileSearchScanProgressResponse>(MethodBase.GetCurrentMethod());
            
            while (response.Response == EResponse.InProgress)
            {
                if (response.Progress > currentProgress)
                {
                    currentProgress = response.Progress;

                    Log.Spam(LogModule.FileSearch, $"Progress {currentProgress}");

                    OnFileSearchProgress?.Invoke(response);
                }

                Thread.Sleep(250);

                response = SendRequest<FileSearchScanProgressResponse>(MethodBase.GetCurrentMethod());
            }

            Log.Verbose(LogModule.FileSearch, $"QuerySearchProgress {response.Response} {response.Progress}");

            return response;
        }

        /// <summary>
        /// Plain pass-through to the host, with no polling or events.
        /// </summary>
        public FileSearchGetFileResponse GetFile(FileSearchGetFileArgs args)
        {
            return SendRequest<FileSearchGetFileResponse>(args, MethodBase.GetCurrentMethod());
        }

        public FileSearchOrderResponse Order(FileSearchOrderArgs args)
        {
            return SendRequest<FileSearchOrderResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
