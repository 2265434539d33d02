/*
 * Runs manual product-update commands (check, download, and download-and-install) as background
 * tasks and reports their outcome through a status query. Each command method refuses to start
 * while the shared _commandTask is unfinished. Otherwise it starts a task that calls a backend
 * resolved lazily from the Unity container, and it returns PROCESSED at once. Each task turns the
 * backend's answer, or any exception, into the shared _lastResult and then clears _commandTask.
 * Callers therefore start a command and poll GetStatus until it stops reporting
 * TASK_STILL_RUNNING, then read Result.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Microsoft.Practices.Unity;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using BackendInterfaces = Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces;
using ManualProductUpdateResult = Dalrotia.SystemSpeedup.Core.Services.Interface.ManualProductUpdateResult;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class ManualProductUpdateService : HostBaseService, IManualProductUpdateServiceHost
    {
        /// <summary>
        /// Non-null while a command is running. Each task clears it as its last step, and every
        /// command refuses to start while it holds an unfinished task.
        /// </summary>
        private Task _commandTask;
        /// <summary>
        /// Holds the outcome of the most recent finished command. It starts as ERROR, so GetStatus
        /// called before any command reports ERROR. It is not reset when a new command starts, so
        /// while a task runs, GetStatus returns the previous outcome.
        /// </summary>
        private ManualProductUpdateResult _lastResult = ManualProductUpdateResult.ERROR;

        /// <summary>
        /// Cached once resolved. It stays null while the container has no registration, so each
        /// later call repeats the lookup.
        /// </summary>
        private IProductUpdateBackend _backend;

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Returns null when IProductUpdateBackend is not registered; the command tasks then throw
        /// when calling through it, and their catch blocks record ERROR.
        /// </summary>
        private IProductUpdateBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IProductUpdateBackend>())
            {
                _backend = Container.Resolve<IProductUpdateBackend>() ;
            }
            return _backend;
        }

        private string GetTempFolder()
        {
            // The subpath is joined by plain string concatenation, so the result always ends in a
            // backslash and points under the machine-wide application data folder.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                   @"\Dalrotia\SystemSpeedup\Update\";
        }

        /// <summary>
        /// Check product update asynchronously
        /// </summary>
        public DefaultResponse Check()
        {
            // With no stored task, ?. yields null, and null == false is false. A completed task
            // gives true == false, also false. So only a stored, unfinished task counts as busy.
            if (_commandTask?.IsCompleted == false)
            {
                Log.Error(LogModule.API_MODULE, "Cannot check for updates - another task is still busy");
                return new DefaultResponse() { Response = EResponse.TASK_ALREADY_RUNNING };
            }

            // The task clears _commandTask itself, but a fast task can finish before this
            // assignment and leave its finished task stored here; the busy tests therefore count
            // a finished task as not busy.
            _commandTask = TaskFactory.Start("ManualProductUpdateCheckCommand", () =>
            {
                Log.Verbose(LogModule.API_MODULE, "Checking manually for updates ...");
                try
                {
                    // The backend returns its own ManualProductUpdateResult enum, a separate type
                    // from this service's enum of the same name, so each case is translated
                    // explicitly.
                    switch (GetBackend().Check())
                    {
                        case BackendInterfaces.ManualProductUpdateResult.DOWNLOAD_COMPLETED:
                            _lastResult = ManualProductUpdateResult.UPDATE_ERROR;
                            break;
                        case BackendInterfaces.ManualProductUpdateResult.UPDATE_AVAILABLE:
                            _lastResult = ManualProductUpdateResult.UPDATE_AVAILABLE;
                            break;
                        default:
                            _lastResult = ManualProductUpdateResult.ERROR;;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, including the one thrown when no backend is registered, are
                    // logged and stored as ERROR instead of faulting the task, so the clearing of
                    // _commandTask below still runs.
                    _lastResult = ManualProductUpdateResult.ERROR;
                    Log.Error(LogModule.API_MODULE, "Checking manually for updates error: " + ex.Message);
                }
                Log.Verbose(LogModule.API_MODULE, "Checking manually for updates result: " + _lastResult.ToString());
                // Cleared only after _lastResult is written, so a poll that finds no running task
                // reads the final result.
                _commandTask = null;
            });
            return new DefaultResponse() { Response = EResponse.PROCESSED };
        }

        /// <summary>
        /// Download and install product update asynchronously
        /// </summary>
        public DefaultResponse Install()
        {
            // Unlike Check and Download, this refusal is not logged.
            if (_commandTask?.IsCompleted == false)
            {
                return new DefaultResponse() { Response = EResponse.TASK_ALREADY_RUNNING };
            }

            _commandTask = TaskFactory.Start("ManualProductUpdateCheckCommand", () =>
            {
                try
                {
                    // Only DOWNLOAD_COMPLETED from the backend counts as success here; any other
                    // value is stored as ERROR.
                    var res = GetBackend().DownloadAndInstall(1);
                    if (res != BackendInterfaces.ManualProductUpdateResult.DOWNLOAD_COMPLETED)
                    {
                        _lastResult = ManualProductUpdateResult.ERROR;
                        Log.Error(LogModule.API_MODULE, "Download or installation of manual update failed");
                    }
                    else
                    {
                        _lastResult = ManualProductUpdateResult.INSTALL_COMPLETED;
                        Log.Info(LogModule.API_MODULE, "Manual update successfully downloaded and installed");
                    }
                }
                catch (Exception ex)
                {
                    _lastResult = ManualProductUpdateResult.ERROR;
                    Log.Error(LogModule.API_MODULE, "Downloading and/or installing manual update error: " + ex.Message);
                }
                // Reached even after an exception, because the catch block does not rethrow.
                _commandTask = null;
            });
            return new DefaultResponse() { Response = EResponse.PROCESSED };
        }

        /// <summary>
        /// Download product update asynchronously to temp folder
        /// </summary>
        public DefaultResponse Download()
        {
            if (_commandTask?.IsCompleted == false)
            {
                Log.Error(LogModule.API_MODULE, "Cannot download updates - another task is still busy");
                return new DefaultResponse() { Response = EResponse.TASK_ALREADY_RUNNING };
            }

            _commandTask = TaskFactory.Start("ManualProductUpdateCheckCommand", () =>
            {
                try
                {
                    // The update folder path is rebuilt for each download and passed to the
                    // backend as the download target.
                    var res = GetBackend().Download(GetTempFolder());;
                    if (res != BackendInterfaces.ManualProductUpdateResult.DOWNLOAD_COMPLETED)
                    {
                        _lastResult = ManualProductUpdateResult.ERROR;
                        Log.Error(LogModule.API_MODULE, "Download of manual update failed");
                    }
                    else
                    {
                        // UPDATE_DOWNLOADED lets a poller tell a finished download apart from
                        // INSTALL_COMPLETED.
                        _lastResult = ManualProductUpdateResult.UPDATE_DOWNLOADED;
                        Log.Info(LogModule.API_MODULE, "Manual update successfully downloaded");
                    }
                }
                catch (Exception ex)
                {
                    _lastResult = ManualProductUpdateResult.ERROR;
                    Log.Error(LogModule.API_MODULE, "Downloading manual update error: " + ex.Message);
                }
                _commandTask = null;
            });
            return new DefaultResponse() { Response = EResponse.PROCESSED };
        }

        /// <summary>
        /// Get last result of async installt, download or check command
        /// </summary>
        public ManualProductUpdateGetStatusResponse GetStatus()
        {
            // TASK_STILL_RUNNING tells the poller to keep waiting, while Result still holds the
            // previous command's outcome; once the task is cleared or completed, PROCESSED is
            // returned with the final Result.
            if (_commandTask?.IsCompleted == false)
            {
                return new ManualProductUpdateGetStatusResponse { Response = EResponse.TASK_STILL_RUNNING, Result = _lastResult};
            }
            return new ManualProductUpdateGetStatusResponse { Response = EResponse.PROCESSED, Result = _lastResult };
        }
    }
}
