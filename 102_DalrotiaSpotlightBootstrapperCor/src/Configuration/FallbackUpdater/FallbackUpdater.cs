/*
 * Installs and removes the Fallback Updater, a Windows service whose executable is copied from the
 * parent setup process. Install and Uninstall each hold an ISingleInstance for their whole run and
 * return AnotherInstanceRunning if another run already holds it. Install runs its steps in a fixed
 * order and stops at the first failure with a step-specific result code; steps already done stay
 * in place. Uninstall first runs every pre-uninstall action, then stops and deletes the service,
 * task, folder and uninstall key, logging any failure. It returns Ok whenever it holds the single
 * instance. TryGetPresetupProcessFilePath supplies the source file for the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    [ExportEx(typeof(IFallbackUpdater))]
    internal sealed class FallbackUpdater : IFallbackUpdater
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<FallbackUpdater>();

        private readonly IProgramOptions _programOptions;
        private readonly IFallbackUpdaterScheduledTask _scheduledTask;
        private readonly IWindowsService _windowsService;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IProcessFactory _processFactory;
        private readonly ISecuredFile _securedFile;
        private readonly IUninstallRegistryKey _uninstallRegistryKey;
        private readonly ISingleInstanceFactory _singleInstanceFactory;
        /// <summary>
        /// Injected as an array, so every registered IPreUninstallAction runs, in array order.
        /// </summary>
        private readonly IPreUninstallAction[] _preUninstallActions;

        public FallbackUpdater(IProgramOptions programOptions, IFallbackUpdaterScheduledTask scheduledTask,
            IWindowsService windowsService,
            IFileSystemUtils fileSystemUtils, IProcessFactory processFactory, ISecuredFile securedFile,
            IUninstallRegistryKey uninstallRegistryKey, ISingleInstanceFactory singleInstanceFactory,
            IPreUninstallAction[] preUninstallActions)
        {
            _programOptions = programOptions;
            _scheduledTask = scheduledTask;
            _windowsService = windowsService;
            _fileSystemUtils = fileSystemUtils;
            _processFactory = processFactory;
            _securedFile = securedFile;
            _uninstallRegistryKey = uninstallRegistryKey;
            _singleInstanceFactory = singleInstanceFactory;
            _preUninstallActions = preUninstallActions;
        }

        public FallbackUpdaterResultCode Install()
        {
            // The single instance is disposed on every return path, which frees the mutex for the
            // next run.
            using (var singleInstance = _singleInstanceFactory.Create())
            {
                if (!singleInstance.IsFirst)
                {
                    return FallbackUpdaterResultCode.AnotherInstanceRunning;
                }

                // Stopping comes before the copy so that the service executable can be
                // overwritten; a service that does not exist counts as stopped.
                if (!_windowsService.EnsureStopped(TimeSpan.FromSeconds(15)))
                {
                    return FallbackUpdaterResultCode.ServiceStopTimeoutExceeded;
                }

                // The target folder is the directory of the service executable path.
                if (!CreateDirectory())
                {
                    return FallbackUpdaterResultCode.DestinationDirectoryNotCreated;
                }

                var result = CopyFallbackUpdater();
                if (result != FallbackUpdaterResultCode.Ok)
                {
                    return result;
                }

                // The service is registered only after its executable is in place.
                if (!_windowsService.Install())
                {
                    return FallbackUpdaterResultCode.WindowsServiceNotInstalled;
                }

                if (!_scheduledTask.Create())
                {
                    return FallbackUpdaterResultCode.ScheduledTaskCreationFailed;
                }

                if (!_uninstallRegistryKey.Create())
                {
                    return FallbackUpdaterResultCode.RegistryEntriesNotCreated;
                }

                _logger.Info("Successfully installed fallback updater");
                return FallbackUpdaterResultCode.Ok;
            }
        }

        public FallbackUpdaterResultCode Uninstall()
        {
            // Pre-uninstall actions run before the single-instance check. Their outcomes are only
            // logged and never stop the uninstall.
            foreach (var preUninstallAction in _preUninstallActions)
            {
                _logger.Info("Waiting for uninstallation precondition " + preUninstallAction.GetType().Name);
                var result = preUninstallAction.Invoke();
                _logger.Write(result ? TraceEventType.Information : TraceEventType.Warning,
                    "Waiting for uninstallation precondition " + preUninstallAction.GetType().Name + " " +
                    (result ? "succeeded" : "failed"));
            }

            using (var singleInstance = _singleInstanceFactory.Create())
            {
                if (!singleInstance.IsFirst)
                {
                    return FallbackUpdaterResultCode.AnotherInstanceRunning;
                }

                // The steps run in order inside one try, so the first exception skips the
                // remaining steps. It is logged as a warning, and the method still returns Ok.
                try
                {
                    // The result is ignored; deletion proceeds even if the service did not stop
                    // within 15 seconds.
                    _windowsService.EnsureStopped(TimeSpan.FromSeconds(15));
                    _scheduledTask.Delete();
                    _windowsService.Delete();
                    // Recursively deletes the whole directory that contains the service
                    // executable.
                    _fileSystemUtils.DeleteDirectory(Path.GetDirectoryName(_windowsService.ExecutablePath), true);
                    _uninstallRegistryKey.Remove();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Couldn't uninstall fallback updater completely");
                }

                return FallbackUpdaterResultCode.Ok;
            }
        }

        public bool TryGetPresetupProcessFilePath(out string filePath)
        {
            filePath = string.Empty;

            try
            {
                // Without an OriginalFileName in the program options, there is nothing to compare
                // the parent process against.
                if (string.IsNullOrEmpty(_programOptions.OriginalFileName))
                {
                    _logger.Debug("No presetup process specified");
                    return false;
                }

                // The presetup process must be the direct parent of this process. A missing
                // current or parent process, or an empty path, returns false.
                var parentProcess = _processFactory.GetCurrent()?.Parent;
                if (string.IsNullOrEmpty(parentProcess?.FilePath))
                {
                    _logger.Debug("No parent process found");
                    return false;
                }

                filePath = parentProcess.FilePath;

                // The comparison appends .exe to the parent's name and ignores case, so
                // OriginalFileName "Setup.EXE" matches a parent named "setup".
                if (!_programOptions.OriginalFileName.Equals(parentProcess.Name + ".exe",
                    StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Error("Presetup process name " + _programOptions.OriginalFileName +
                                  " doesn't match with parent process " + parentProcess.Name + ".exe");
                    return false;
                }

                if (!string.IsNullOrEmpty(filePath))
                {
                    _logger.Debug($"Found presetup process with ID {parentProcess.Id} at {filePath}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading process data is logged and results in false.
                _logger.Error(ex, "Couldn't get presetup process file path");
            }

            return false;
        }

        private bool CreateDirectory()
        {
            try
            {
                _fileSystemUtils.CreateDirectory(Path.GetDirectoryName(_windowsService.ExecutablePath));
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Couldn't create directory");
                return false;
            }
        }

        /// <summary>
        /// Copies the parent setup executable to the service path inside ISecuredFile.Run, passing
        /// an ApplicationContext for the presetup file.
        /// </summary>
        private FallbackUpdaterResultCode CopyFallbackUpdater()
        {
            string presetupProcessFilePath;
            if (!TryGetPresetupProcessFilePath(out presetupProcessFilePath))
            {
                return FallbackUpdaterResultCode.PresetupProcessNotFound;
            }

            // The context wraps the presetup file path; the copy source is read back from
            // context.File.FullName.
            var context = new ApplicationContext(presetupProcessFilePath, string.Empty);

            var isFileCopied = false;
            var didFileExistBefore = false;

            var destinationPath = _windowsService.ExecutablePath;

            if (!_securedFile.Run(context, () =>
            {
                try
                {
                    // A read-only flag on an existing file would make the overwrite fail, so it is
                    // cleared first. A failure here is only logged, and the copy is still tried.
                    didFileExistBefore = _fileSystemUtils.FileExists(destinationPath);
                    if (didFileExistBefore)
                    {
                        _fileSystemUtils.RemoveReadOnlyFileAttribute((destinationPath));
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception's HRESULT together with whether the target already
                    // existed.
                    var errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                    _logger.Error(ex,
                        $"Couldn't remove updater file readonly flag (error: {errorCode}, file existed before: {didFileExistBefore})");
                }

                try
                {
                    // Overwrite is enabled so that an already installed executable is replaced.
                    _fileSystemUtils.CopyFile(context.File.FullName, destinationPath, true);
                    isFileCopied = true;
                }
                catch (Exception ex)
                {
                    var errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                    _logger.Error(ex,
                        $"Couldn't copy updater file (error: {errorCode}, file existed before: {didFileExistBefore})");
                }
            }))
            {
                // A false return from Run maps to PresetupFileNotSecured, whether or not the copy
                // ran.
                return FallbackUpdaterResultCode.PresetupFileNotSecured;
            }

            // Once Run has returned true, the copy decides the result: Ok if it completed,
            // otherwise PresetupFileNotCopied.
            return isFileCopied ? FallbackUpdaterResultCode.Ok : FallbackUpdaterResultCode.PresetupFileNotCopied;
        }
    }
}
