/*
 * Fetches the bootstrapper's update information and downloads the offered file into a given path,
 * waiting for the download to finish. GetUpdate asks the update bridge for bootstrapper update
 * info and stops when it is not valid. Otherwise it creates and secures the target folder,
 * downloads the file synchronously, and schedules the file for deletion after reboot once the
 * download succeeds. Download errors become false, but an exception from the update bridge is
 * passed on to the caller.
 */
using ProgressChangedEventArgs = System.ComponentModel.ProgressChangedEventArgs;
using Dalrotia.FileDownloader;
using Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge;
using Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge.CommandParamsFactories;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System;
using System.ComponentModel;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    [ExportEx(typeof(ISelfUpdater))]
    public class SelfUpdater : ISelfUpdater
    {
        /// <summary>
        /// The longest time, in minutes, that DownloadUpdateAs waits for the completion event
        /// before reporting failure.
        /// </summary>
        private const int DownloadTimeoutMinutes = 5;
        private readonly IUpdateBridge _updateBridge;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IDownloaderFactory _downloaderFactory;
        private readonly IBootstrapperCommandParamsFactory _commandParamsFactory;
        private readonly ILogger _logger = LoggerFactory.GetLogger<SelfUpdater>();
        public SelfUpdater(IUpdateBridge updateBridge, IFileSystemUtils fileSystemUtils, IDownloaderFactory downloaderFactory, IBootstrapperCommandParamsFactory commandParamsFactory)
        {
            _updateBridge = updateBridge;
            _fileSystemUtils = fileSystemUtils;
            _downloaderFactory = downloaderFactory;
            _commandParamsFactory = commandParamsFactory;
        }

        public event EventHandler<ProgressChangedEventArgs> OnProgressChanged;

        public bool GetUpdate(FileInfo updateFile)
        {
            // A result that is not valid returns false before any folder or file is touched.
            var updateInfo = _updateBridge.GetUpdateInfo(_commandParamsFactory.Create("bootstrapper"));
            if (!updateInfo.IsValid)
            {
                return false;
            }

            // A folder that already exists is used as it is; only a new one gets the access rules.
            EnsureDirectoryExists(updateFile.DirectoryName);
            var result = DownloadUpdateAsSafe(updateInfo, updateFile.FullName);
            if (result)
            {
                // Runs only after a successful download, so the downloaded file is cleaned up on
                // the next reboot.
                _fileSystemUtils.ScheduleDeleteAfterReboot(updateFile.FullName);
            }

            _logger.Info($"Downloading update to \"{updateFile.FullName}\" was successful: {result}");

            return result;
        }

        private void EnsureDirectoryExists(string directoryName)
        {
            if (!_fileSystemUtils.DirectoryExists(directoryName))
            {
                _fileSystemUtils.CreateDirectory(directoryName);
                // Passes rules granting full control to the built-in Administrators group and to
                // LocalSystem.
                _fileSystemUtils.SecureDirectory(directoryName, new FileAccessRule(WellKnownSidType.BuiltinAdministratorsSid, FileSystemRights.FullControl),
                    new FileAccessRule(WellKnownSidType.LocalSystemSid, FileSystemRights.FullControl));
            }
        }

        private bool DownloadUpdateAsSafe(UpdateInfo updateInfo, string fileName)
        {
            try
            {
                return DownloadUpdateAs(updateInfo, fileName);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Self update download error");
                return false;
            }
        }

        private bool DownloadUpdateAs(UpdateInfo updateInfo, string fileName)
        {
            // Connects the download callback to the blocking wait below; it starts unsignalled.
            var downloadFinishedEvent = new ManualResetEvent(false);
            bool downloadSucceeded = false;

            var downloader = _downloaderFactory.Create();

            // Wraps each downloader progress report in a fresh ProgressChangedEventArgs with the
            // same percentage and user state.
            downloader.DownloadProgressChanged += (sender, args) =>
                OnProgressChanged?.Invoke(this, new ProgressChangedEventArgs(args.ProgressPercentage, args.UserState));

            downloader.DownloadFileCompleted += (sender, args) =>
            {
                // The flag is written before the event is set, so the waiting thread reads the
                // final value once it wakes.
                downloadSucceeded = args.State == CompletedState.Succeeded;
                downloadFinishedEvent.Set();
            };

            // Both handlers are attached before the download starts, so an early completion cannot
            // be missed.
            downloader.DownloadFileAsync(updateInfo.DownloadUrl, fileName);

            // Returns false on timeout or on any completion state other than Succeeded.
            return downloadFinishedEvent.WaitOne(TimeSpan.FromMinutes(DownloadTimeoutMinutes)) && downloadSucceeded;
        }
    }
}
