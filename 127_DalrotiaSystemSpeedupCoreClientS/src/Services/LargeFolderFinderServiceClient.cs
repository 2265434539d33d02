/*
 * Client for the large-folder finder: scan, cancel, compression and folder queries go to the host
 * service through SendRequest, while deleting a folder or file runs directly in this process. A
 * successful StartScan or StartCompressionForItem starts a background task that polls
 * QueryProgress, raising OnLargeFolderFinderProgress as progress rises and once at the end. Cancel
 * polls until the host reports Cancelled, then raises OnLargeFolderFinderCancelled. The background
 * tasks share _queryTask, and the poll interval in _pollTime is set by whichever operation started
 * last. Local deletion walks a directory tree bottom-up, removing files, then subfolders, then the
 * folder, summing the bytes freed and tracking whether anything was left behind.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
    using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    public class LargeFolderFinderServiceClient : ClientBaseService, ILargeFolderFinderServiceClient, ILargeFolderFinderServiceBase, IFileFinderService
    {
        /// <summary>
        /// Null while no poller runs; the start methods launch a poller only when it is null, and
        /// each task sets it back to null when finished.
        /// </summary>
        private System.Threading.Tasks.Task _queryTask;

        /// <summary>
        /// Milliseconds between progress polls, read by QueryProgress on every iteration. StartScan
        /// sets 250 and StartCompressionForItem sets 100, so whichever ran last decides the rate,
        /// even for a poller already looping.
        /// </summary>
        private int _pollTime = 250;

        public event LargeFolderFinderProgressEventHandler OnLargeFolderFinderProgress;

        public event LargeFolderFinderCancelledEventHandler OnLargeFolderFinderCancelled;

        protected override Type HostServiceType => typeof(ILargeFolderFinderServiceHost);

        public DefaultResponse StartScan(LargeFolderFinderStartScanArgs args)
        {
            // Reset before the request so that a scan after a compression goes back to 250 ms
            // polling.
            _pollTime = 250;

            DefaultResponse response = base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            if (response.Response == EResponse.Success && _queryTask == null)
            {
                // The name passed is StartScan's, evaluated outside the lambda. Once QueryProgress
                // returns the non-pending response, it is raised as a last progress event before
                // the field is cleared.
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    LargeFolderFinderProgressResponse queryResponse = QueryProgress();

                    OnLargeFolderFinderProgress?.Invoke(queryResponse);

                    _queryTask = null;
                }, null);
            }
            
            return response;
        }

        public DefaultResponse Cancel()
        {
            DefaultResponse response = base.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            if (response.Response == EResponse.Success)
            {
                // Starts without the null check the start methods use, replacing _queryTask.
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    // response is Success on entry, so at least one QueryCancelStatus call is
                    // made; it repeats at a fixed 250 ms, independent of _pollTime, until the host
                    // reports Cancelled.
                    while (response.Response != EResponse.Cancelled)
                    {
                        response = QueryCancelStatus();

                        Thread.Sleep(250);
                    }

                    OnLargeFolderFinderCancelled?.Invoke(new DefaultResponse { Response = EResponse.Cancelled });

                    _queryTask = null;
                }, null);
            }

            return response;
        }

        public DefaultResponse QueryCancelStatus()
        {
            return base.SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Blocks until the host answers something other than ScanResultPending and returns that
        /// answer. Progress events fire only on an increase over the best value seen, starting from
        /// 0.0; with reports of 0.0, 0.4, 0.4 and 0.9, only 0.4 and 0.9 are raised.
        /// </summary>
        public LargeFolderFinderProgressResponse QueryProgress()
        {
            double currentProgress = 0.0;
            LargeFolderFinderProgressResponse response = base.SendRequest<LargeFolderFinderProgressResponse>(MethodBase.GetCurrentMethod());
            while (response.Response == EResponse.ScanResultPending)
            {
                if (response.Progress > currentProgress)
                {
                    currentProgress = response.Progress;
                    OnLargeFolderFinderProgress?.Invoke(response);
                }

                Thread.Sleep(_pollTime);
                
                response = base.SendRequest<LargeFolderFinderProgressResponse>(MethodBase.GetCurrentMethod());
            }
            
            return response;
        }

        /// <summary>
        /// Like the other pass-through methods, this sends its args with this method's MethodBase
        /// and returns the host's response as is.
        /// </summary>
        public LargeFolderFinderRootDriveScanResultResponse QueryScanResult(LargeFolderFinderSelectedRootDriveArgs args)
        {
            return base.SendRequest<LargeFolderFinderRootDriveScanResultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public FileFinderUserPathSelectionResponse GetUserPathSelection()
        {
            return base.SendRequest<FileFinderUserPathSelectionResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args)
        {
            return base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes locally with the current process's rights rather than through the host. The
        /// result always carries Success; the real outcome is in DeletedFileSize and
        /// AllItemsDeleted.
        /// </summary>
        public LargeFolderFinderDeletionResponse DeleteFolderOrFileWithUserRights(string path, bool isDirectory)
        {
            // Both stay at these values when the FileInfo or DirectoryInfo constructor throws, for
            // example on a malformed path.
            long deletedFileSize = 0;
            bool allItemsDeleted = false;

            try
            {
                if (isDirectory)
                {
                    DirectoryInfo dir = new DirectoryInfo(path);

                    deletedFileSize = this.RecursivelyDeleteDirectory(dir, out allItemsDeleted);
                }
                else
                {
                    // The length is read before deletion, and deletedFileSize is assigned only
                    // after File.Delete succeeds, so a failed delete reports 0 bytes; a missing
                    // file makes Length throw, giving 0 and false.
                    FileInfo info = new FileInfo(path);
                    long size = info.Length;
                    File.Delete(path);
                    deletedFileSize = size;

                    allItemsDeleted = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller learns of them through the size and flag,
                // not through Response.
                Log.Error(LogModule.ExceptionHandling, "Error deleting large folder/item " + path + ", exception: " + ex.Message);
            }

            return new LargeFolderFinderDeletionResponse()
            {
                Response = EResponse.Success,
                DeletedFileSize = deletedFileSize,
                AllItemsDeleted = allItemsDeleted
            };
        }

        /// <summary>
        /// Returns the bytes of the files it removed and reports through allItemsDeleted whether
        /// anything under rootFolder, or the folder itself, survived. Files go first, then
        /// subfolders, and rootFolder last, because DirectoryInfo.Delete() without the recursive
        /// flag throws on a non-empty directory. Example: root holds a.txt (10 bytes) and sub\b.txt
        /// (5 bytes, locked). a.txt is deleted, b.txt fails, then sub and root fail as non-empty,
        /// so the result is 10 with allItemsDeleted false.
        /// </summary>
        private long RecursivelyDeleteDirectory(DirectoryInfo rootFolder, out bool allItemsDeleted)
        {
            // A missing folder counts as already deleted: nothing is freed and nothing is left.
            if (!rootFolder.Exists)
            {
                // this folder doesn't even exist
                allItemsDeleted = true;
                return 0;
            }

            long deletedSize = 0;
            
            // Starts true and is only ever turned false, so a single failure in any file, link,
            // subfolder or the folder itself sticks.
            allItemsDeleted = true;
            // Enumeration errors are not caught here; they propagate to
            // DeleteFolderOrFileWithUserRights, which logs them.
            foreach (var file in rootFolder.EnumerateFiles())
            {
                try
                {
                    long fileSize = file.Length;

                    file.Delete();

                    // Size is added only after Delete succeeds, so a locked file contributes
                    // nothing to the total.
                    deletedSize += fileSize;
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.ExceptionHandling, "Couldn't delete file " + file.FullName + ": " + ex.GetType().Name + " - " + ex.Message);
                    allItemsDeleted = false;
                }
            }

            foreach (var folder in rootFolder.EnumerateDirectories())
            {
                // A junction or symbolic link is removed as a link; its target is left untouched.
                if ((folder.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    try
                    {
                        folder.Delete();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(LogModule.ExceptionHandling, "Couldn't delete folder " + folder.FullName + ": " + ex.GetType().Name + " - " + ex.Message);
                        allItemsDeleted = false;
                    }
                    // continue skips the recursive call below, so the files in a link's target are
                    // neither deleted nor counted in deletedSize.
                    continue;
                }

                bool subFolderAllItemsDeleted;
                long subFolderFileSize = this.RecursivelyDeleteDirectory(folder, out subFolderAllItemsDeleted);
                deletedSize += subFolderFileSize;
                // &= lets a failure anywhere in the subtree clear the flag for every ancestor up
                // to the top call.
                allItemsDeleted &= subFolderAllItemsDeleted;
            }

            try
            {
                // Succeeds only if every file and subfolder above was removed; otherwise it throws
                // and the flag goes false.
                rootFolder.Delete();
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.ExceptionHandling, "Couldn't delete folder " + rootFolder.FullName + ": " + ex.GetType().Name + " - " + ex.Message);
                allItemsDeleted = false;
            }

            return deletedSize;
        }

        public LargeFolderFinderAvailableSizeResponse GetAvailableSize()
        {
            return base.SendRequest<LargeFolderFinderAvailableSizeResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SetCompressionForItem(LargeFolderFinderItemCompressionArgs args)
        {
            return base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse StartCompressionForItem(LargeFolderFinderItemCompressionArgs args)
        {
            // Compression progress is polled every 100 ms instead of 250. It is set before the
            // request so that the poller, if started, uses it from its first sleep.
            _pollTime = 100;

            var response = base.SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

            // Uses the same _queryTask guard as StartScan, so no poller starts while another task
            // is stored there.
            if (response.Response == EResponse.Success && _queryTask == null)
            {
                _queryTask = TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    LargeFolderFinderProgressResponse queryResponse = QueryProgress();

                    OnLargeFolderFinderProgress?.Invoke(queryResponse);

                    _queryTask = null;
                }, null);
            }

            return response;
        }

        public LargeFolderFinderCompressionResponse QueryLastCompressionResult()
        {
            return base.SendRequest<LargeFolderFinderCompressionResponse>(MethodBase.GetCurrentMethod());
        }

        public LargeFolderFolderFilesResponse GetFilesOfFolder(LargeFolderFinderGetItemInfoArgs args)
        {
            return base.SendRequest<LargeFolderFolderFilesResponse>(args, MethodBase.GetCurrentMethod());
        }

        public LargeFolderGetInfoResponse GetFolderInfo(LargeFolderFinderGetItemInfoArgs args)
        {
            return base.SendRequest<LargeFolderGetInfoResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
