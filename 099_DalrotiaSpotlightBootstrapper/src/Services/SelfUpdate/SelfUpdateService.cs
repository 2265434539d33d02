/*
 * Runs the self-update check and reports it through two events. CheckForUpdatesAsync returns at
 * once: it either raises NotSupported on the caller's thread or hands CheckForUpdates to a
 * background thread. That method picks a download path in a fresh temporary folder, lets the self
 * updater fetch the file, and raises the finished event with the result. While the download runs,
 * progress from the updater is forwarded as this service's progress event.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System;
using System.ComponentModel;
using System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    [ExportEx(typeof(ISelfUpdateService))]
    public class SelfUpdateService : ISelfUpdateService
    {
        private const string FallbackUpdateFileName = "Dalrotia.exe";
        private readonly IProgramOptions _programOptions;
        private readonly ITaskRunner _taskRunner;
        private readonly ISelfUpdateSupportedProvider _selfUpdateSupportedProvider;
        private readonly ISelfUpdater _selfUpdater;
        private readonly ILogger _logger = LoggerFactory.GetLogger<SelfUpdateService>();

        public SelfUpdateService(IProgramOptions programOptions, ITaskRunner taskRunner, 
            ISelfUpdateSupportedProvider selfUpdateSupportedProvider, ISelfUpdater selfUpdater)
        {
            _programOptions = programOptions;
            _taskRunner = taskRunner;
            _selfUpdateSupportedProvider = selfUpdateSupportedProvider;
            _selfUpdater = selfUpdater;
        }

        public event EventHandler<SelfUpdateFinishedEventArgs> OnSelfUpdateFinished;
        public event EventHandler<SelfUpdateProgressChangedEventArgs> OnSelfUpdateProgressChanged;

        public void CheckForUpdatesAsync()
        {
            if (!_selfUpdateSupportedProvider.IsSupported())
            {
                _logger.Info("Self update is not supported");
                // This is raised synchronously on the calling thread, unlike the results below,
                // which arrive on the background thread.
                OnSelfUpdateFinished?.Invoke(this, new SelfUpdateFinishedEventArgs(SelfUpdateResult.NotSupported));
                return;
            }

            _logger.Info("Running self update");
            _taskRunner.RunOnBackgroundThread(CheckForUpdates);
        }

        private void CheckForUpdates()
        {
            try
            {
                _logger.Info("Checking for self updates");

                var fileInfo = GetUpdateFileName();
                // GetUpdate returns false both when no valid update is offered and when the
                // download fails, and both of those cases are reported as UpToDate.
                var updateAvailable = DownloadUpdateFile(fileInfo);

                _logger.Info($"Self update available: {updateAvailable}");
                // The file is attached for UpToDate as well as UpdateAvailable; any exception
                // instead gives UpdateError with no file.
                OnSelfUpdateFinished?.Invoke(this, new SelfUpdateFinishedEventArgs(updateAvailable ? SelfUpdateResult.UpdateAvailable : SelfUpdateResult.UpToDate, fileInfo));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to check for self updates");
                OnSelfUpdateFinished?.Invoke(this, new SelfUpdateFinishedEventArgs(SelfUpdateResult.UpdateError));
            }
        }

        /// <summary>
        /// Keeps the original file name when known, otherwise falls back to Dalrotia.exe.
        /// </summary>
        private FileInfo GetUpdateFileName()
        {
            // A new GUID folder under the temp path gives each check its own directory, so earlier
            // downloads are never overwritten.
            var dirName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var fileName = _programOptions.OriginalFileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = FallbackUpdateFileName;
            }

            return new FileInfo(Path.Combine(dirName, fileName));
        }

        private bool DownloadUpdateFile(FileInfo updateFile)
        {
            // The forwarding handler is attached only for the duration of the download. The
            // finally block detaches it even when GetUpdate throws, so later checks do not add
            // duplicate handlers.
            _selfUpdater.OnProgressChanged += SelfUpdaterOnProgressChanged;
            try
            {
                return _selfUpdater.GetUpdate(updateFile);
            }
            finally
            {
                _selfUpdater.OnProgressChanged -= SelfUpdaterOnProgressChanged;
            }
        }

        private void SelfUpdaterOnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OnSelfUpdateProgressChanged?.Invoke(this, new SelfUpdateProgressChangedEventArgs(e.ProgressPercentage));
        }
    }
}
