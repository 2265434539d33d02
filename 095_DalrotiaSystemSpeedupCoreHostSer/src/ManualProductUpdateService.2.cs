/*
 * Runs manual product update commands one at a time on a background task. Check and Install each
 * start a work method through TaskFactory and answer at once with StatusAccepted, or with
 * StatusError while the previous task is still running. The work methods call the lazily resolved
 * update backend and store the outcome in _lastResult. GetStatus reports that outcome together
 * with a busy or accepted flag. Both commands share the _commandTask slot, so a running check
 * blocks an install and the reverse. The Container property has to be set before the first
 * command, because GetBackend resolves through it.
 */
using System;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;
using ServiceStack.Text;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class ManualProductUpdateService : HostBaseService
    {
        public ManualProductUpdateService()
        {
            // Until a command finishes, GetStatus reports Failed, so a status query made before
            // any check or install does not read as success.
            _lastResult = ManualProductUpdateResult.Failed;
        }

        #region Properties

        /// <summary>
        /// The IoC container to use.
        /// </summary>
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Gets the appropriate backend used to execute the commands.
        /// </summary>
        /// <returns>The backend instance used to execute the commands.</returns>
        private IProductUpdateBackend GetBackend()
        {
            // Lazy
            if (_backend == null && Container.IsRegistered<IProductUpdateBackend>())
            {
                // Resolved once and cached; when nothing is registered the field stays null, the
                // work methods' calls on it throw, and their catch blocks turn that into Failed.
                _backend = Container.Resolve<IProductUpdateBackend>();
            }
            return _backend;
        }

        /// <summary>
        /// Gets the temp (download) folder.
        /// </summary>
        /// <returns></returns>
        private string GetTempFolder()
        {
            string programDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // The trailing backslash makes this a folder path: with CommonApplicationData at
            // C:\ProgramData the result is C:\ProgramData\Dalrotia\SystemSpeedup\Update\.
            return string.Format(@"{0}\Dalrotia\SystemSpeedup\Update\", programDataFolder);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks for any (optimizer) updates.
        /// </summary>
        /// <returns>Returns with the response.</returns>
        public DefaultResponse Check()
        {
            // IsCompleted == false is true only for an existing, unfinished task; a null field
            // gives null, which is not equal to false, so having no task counts as idle.
            if (_commandTask?.IsCompleted == false)
            {
                return new DefaultResponse
                {
                    Response = EResponse.StatusError
                };
            }

            // The work method clears the field when done, but a fast task can finish before this
            // assignment and leave its finished task stored here; the busy tests therefore count a
            // finished task as not busy.
            _commandTask = TaskFactory.Start(
                "ManualProductUpdateCheckCommand", CheckWork);
            
            var response = new DefaultResponse
            {
                Response = EResponse.StatusAccepted
            };

            return response;
        }

        /// <summary>
        /// Installs the dowloaded updates.
        /// </summary>
        /// <returns>Returns with the response.</returns>
        public DefaultResponse Install()
        {
            // Same busy test as Check, on the same field, so an install cannot start while a check
            // or another install is still running.
            if (_commandTask?.IsCompleted == false)
            {
                return new DefaultResponse
                {
                    Response = EResponse.StatusError
                };
            }

            _commandTask = TaskFactory.Start(
                "ManualProductUpdateCheckCommand", InstallWork);

            var response = new DefaultResponse
            {
                Response = EResponse.StatusAccepted
            };

            return response;
        }

        /// <summary>
        /// Gets the last command (download & install) status.
        /// </summary>
        /// <returns></returns>
        public ManualProductUpdateGetStatusResponse GetStatus()
        {
            // While a task runs, _lastResult still holds the previous command's outcome, so Result
            // describes the command just started only once Response is StatusAccepted.
            if (_commandTask?.IsCompleted == false)
            {
                return new ManualProductUpdateGetStatusResponse
                {
                    Response = EResponse.StatusBusy,
                    Result = _lastResult
                };
            }

            return new ManualProductUpdateGetStatusResponse
            {
                Response = EResponse.StatusAccepted,
                Result = _lastResult
            };
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        private void CheckWork()
        {
            Log.Verbose(LogModule.HostService, "Checking manually for updates ...");

            try
            {
                switch (GetBackend().Check())
                {
                    case OptimizerCheckUpdateResult.NO_UPDATES:
                        _lastResult = ManualProductUpdateResult.NoUpdate;
                        break;
                    case OptimizerCheckUpdateResult.NEW_VERSION:
                        _lastResult = ManualProductUpdateResult.Outdated;
                        break;
                    default:
                        //matches the error case
                        _lastResult = ManualProductUpdateResult.Failed;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null backend, is logged and stored as Failed
                // instead of escaping the background task.
                _lastResult = ManualProductUpdateResult.Failed;

                Log.Error(LogModule.HostService,
                    string.Format("Checking manually for updates error: {0}", ex.Message));

            }

            Log.Verbose(LogModule.HostService,
                string.Format("Checking manually for updates result: {0}", _lastResult));

            // Clearing the slot marks the service idle for Check, Install and GetStatus; this line
            // runs after both the normal path and the exception path.
            _commandTask = null;
        }

        /// <summary>
        /// Downloads & installs the updates.
        /// </summary>
        private void InstallWork()
        {
            try
            {
                var backend = GetBackend();

                // The || short-circuits, so a nonzero Download return skips Install; a nonzero
                // code from either call counts as failure, and only zero from both counts as
                // success.
                if (backend.Download(GetTempFolder()) != 0
                    || backend.Install() != 0)
                {
                    _lastResult = ManualProductUpdateResult.Failed;
                    Log.Error(LogModule.HostService,
                        "Download or installation of manual update failed");
                    // This early return skips the shared clearing at the end of the method, so the
                    // slot is cleared here as well.
                    _commandTask = null;
                    return;
                }
                else
                {
                    _lastResult = ManualProductUpdateResult.Success;
                    Log.Info(LogModule.HostService,
                        "Manual update successfully downloaded and installed");
                }

            }
            catch (Exception ex)
            {
                _lastResult = ManualProductUpdateResult.Failed;

                Log.Error(LogModule.HostService,
                    string.Format("Downloading and/or installing manual update error: {0}", ex.Message));

            }

            _commandTask = null;

        }
        #endregion
    }
}
