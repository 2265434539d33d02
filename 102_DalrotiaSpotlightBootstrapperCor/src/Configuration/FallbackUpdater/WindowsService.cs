/*
 * Describes the Fallback Updater Windows service and drives it through IWindowsServiceUtils. The
 * executable path is fixed at construction as ProgramFiles\<company>\Fallback
 * Updater\<executable>. FallbackUpdater, the scheduled task, the uninstall key and the
 * blocking-process wait all read it from here. Install recreates the service with automatic start,
 * restart-on-failure recovery and delayed start.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    [ExportEx(typeof(IWindowsService))]
    internal sealed class WindowsService : IWindowsService
    {
        private readonly IWindowsServiceUtils _services;

        public WindowsService(IWindowsServiceUtils services, IEnvironment environment)
            : this(ProductDefinitions.FallbackUpdaterServiceName, ProductDefinitions.FallbackUpdaterServiceDescription,
                ProductDefinitions.FallbackUpdaterExecutableName, ProductDefinitions.CompanyName, services, environment)
        {
        }

        internal WindowsService(string name, string description, string executableFileName, string companyName,
            IWindowsServiceUtils services, IEnvironment environment)
        {
            Name = name;
            Description = description;

            var paths = new[]
            {
                environment.ProgramFilesPath,
                companyName,
                "Fallback Updater",
                executableFileName
            };

            // Aggregate folds Path.Combine left to right: Combine(Combine(Combine(programFiles,
            // company), "Fallback Updater"), executable).
            ExecutablePath = paths.Aggregate(Path.Combine);

            _services = services;
        }

        public string Name { get; }

        public string Description { get; }

        public string ExecutablePath { get; }

        public bool EnsureStopped(TimeSpan timeout)
        {
            // A service that does not exist counts as stopped, so the timeout applies only to an
            // installed service.
            return !_services.Exists(Name) || _services.EnsureStopped(Name, timeout);
        }

        public bool Install()
        {
            // Delete existing service first to regenerate recovery policy - in case they have changed
            if (_services.Exists(Name))
            {
                _services.Delete(Name);
            }

            // The service is registered with the argument FallbackUpdater=true. If registration
            // fails, no recovery or delayed-start settings are applied.
            if (!_services.Install(ExecutablePath, "FallbackUpdater=true",
                Name, Description, ServiceStartMode.Automatic))
            {
                return false;
            }

            _services.SetFailureActions(Name, string.Empty,
                new WindowsServiceUtils.ScAction {Type = 1, Delay = 0}, // 1st recovery action: restart immediately
                new WindowsServiceUtils.ScAction {Type = 1, Delay = 0}, // 2nd recovery action: restart immediately
                new WindowsServiceUtils.ScAction {Type = 0, Delay = 0}); // Do nothing with any subsequent failures
            // Delayed start is applied after the service is installed with Automatic start mode.
            _services.SetServiceToStartDelayed(Name);

            return true;
        }

        public void Delete()
        {
            _services.Delete(Name);
        }
    }
}
