/*
 * Installs, starts, stops and queries the Spotlight Windows service through the injected service
 * utilities. The service and worker executable paths are built once from the program files folder
 * and the product definitions. TryStart installs the service when it is missing, sets it to start
 * automatically and then waits for it to run. Installation also registers failure actions that
 * call the worker executable.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(ISpotlightService), IfAlreadyExported.AppendNotKeyed)]
    public class SpotlightService : ISpotlightService
    {
	    private const string HandleServiceStartFailureTaskId = "HandleServiceStartFailure";

        private readonly IWindowsServiceUtils _serviceUtils;
        private readonly IFileSystemUtils _fileSystemUtils;
        /// <summary>
        /// Used by both EnsureStarted and EnsureStopped as the limit for each start or stop wait.
        /// </summary>
        private readonly TimeSpan _serviceOperationTimeout = TimeSpan.FromSeconds(60);
        private readonly string _spotlightServicePath;
        private readonly string _spotlightServiceWorkerPath;
        private readonly ILogger _logger = LoggerFactory.GetLogger<SpotlightService>();

        public SpotlightService(IWindowsServiceUtils serviceUtils, IEnvironment environment, IFileSystemUtils fileSystemUtils)
        {
            _serviceUtils = serviceUtils;
            _fileSystemUtils = fileSystemUtils;
            _spotlightServicePath = Path.Combine(environment.ProgramFilesPath,  $"{ProductDefinitions.CompanyName}\\{ProductDefinitions.ProductName}\\{ProductDefinitions.ServiceFileName}");
            _spotlightServiceWorkerPath = Path.Combine(environment.ProgramFilesPath, $"{ProductDefinitions.CompanyName}\\{ProductDefinitions.ProductName}\\{ProductDefinitions.ServiceWorkerFileName}");
        }

        /// <summary>
        /// Queried on each access, so the answer reflects the service's current registration rather
        /// than a cached value.
        /// </summary>
        public bool Exists => _serviceUtils.Exists(ProductDefinitions.ServiceName);
        
        /// <summary>
        /// Reads the file version of the service executable, not of the running service. On any
        /// failure the out value is an empty Version and the result is false.
        /// </summary>
        public bool TryGetVersion(out Version version)
        {
            version = new Version();
            if (!Exists)
            {
                _logger.Debug("Spotlight service does not exist. Can't get its version.");
                return false;
            }

            try
            {
                version = _fileSystemUtils.GetFileVersion(_spotlightServicePath);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"Can't get service version, error: {e.Message}");
                return false;
            }
        }

        public bool TryStart()
        {
            _logger.Debug("Trying to start Spotlight service");

            // Starts as true so that an already registered service goes straight to the auto-start
            // setting and the start. A failed install skips both and returns false without calling
            // EnsureStarted.
            var installResult = true;
            if (!Exists)
            {
                _logger.Debug("Spotlight service not installed yet. Trying to install Spotlight service.");
                installResult = TryInstall();
            }

            if (installResult)
                _serviceUtils.SetServiceToStartAutomatically(ProductDefinitions.ServiceName);

            return installResult && _serviceUtils.EnsureStarted(ProductDefinitions.ServiceName, _serviceOperationTimeout);
        }

        public bool TryStop()
        {
            // A missing service counts as stopped, so callers get true.
            if (!Exists)
            {
                _logger.Debug("Spotlight service does not exist. No need to try to stop it.");
                return true;
            }

            _logger.Debug("Trying to stop Spotlight service");

            return _serviceUtils.EnsureStopped(ProductDefinitions.ServiceName, _serviceOperationTimeout);
        }

        public bool TryGetStatus(out ServiceControllerStatus status) =>
            _serviceUtils.TryGetStatus(ProductDefinitions.ServiceName, out status);

        private bool TryInstall()
        {
            try
            {
                if (!_serviceUtils.Install(_spotlightServicePath, null, ProductDefinitions.ServiceName, ProductDefinitions.ServiceDisplayName, ServiceStartMode.Automatic))
                    return false;

                // The failure command runs the worker executable, quoted for spaces in the path,
                // with the task id and the quoted service name as arguments. The actions are given
                // in order: two restarts, then running that command, each with no delay.
                _serviceUtils.SetFailureActions(ProductDefinitions.ServiceName, $"\"{_spotlightServiceWorkerPath}\" {HandleServiceStartFailureTaskId} \"{ProductDefinitions.ServiceName}\"",
	                new[]
							{
								new WindowsServiceUtils.ScAction
								{
									Type = WindowsServiceUtils.ScActionType.Restart,
									Delay = 0
								},
								new WindowsServiceUtils.ScAction
								{
									Type = WindowsServiceUtils.ScActionType.Restart,
									Delay = 0
								},
								new WindowsServiceUtils.ScAction
								{
									Type = WindowsServiceUtils.ScActionType.Run,
									Delay = 0
								}
							}
							);
                return true;
            }
            catch (Exception e)
            {
                // Exceptions from either Install or SetFailureActions are logged and reported as
                // false instead of propagating.
                _logger.Error(e, "Failed to register Spotlight service");
                return false;
            }
        }
    }
}
