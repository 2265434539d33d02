/*
 * Abstract base that holds the host services injected by the Unity container and the cleaner
 * identity shared by the scanners. Assigning a non-null Container triggers OnContainerSet, the
 * hook where subclasses can start using the container. GetScanMode packs scanner settings into bit
 * flags.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    public abstract class ScannerBase
    {
        /// <summary>
        /// Log module used for all scanner logging in this hierarchy.
        /// </summary>
        protected const LogModule LogModules = LogModule.SystemCleaner;

        private IUnityContainer _container;

        #region Dependency container properties

        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }

        [Dependency]
        public IStatisticsServiceHost StatisticsService { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                // A null assignment stores null without calling the hook, so OnContainerSet only
                // runs after a container has been set.
                if (_container != null)
                {
                    OnContainerSet();
                }
            }
        }

        #endregion
        protected CleanerName CleanerName { get; set; }

        /// <summary>
        /// Raised when the container is set and dependency (host) services are available.
        /// </summary>
        protected virtual void OnContainerSet()
        {
            Log.Spam(LogModules, "OnContainerSet: <" + GetType().Name + ">");
        }

        /// <summary>
        /// Returns the scan mode derived from the scanner settings.
        /// </summary>
        protected long GetScanMode()
        {
            // Bit 0 is 1 when the AdditionalLocations setting is empty or whitespace, and 0
            // otherwise.
            var additionalLocations = string.IsNullOrWhiteSpace(ServiceHelper.ReadStrSetting(SettingsService, "Scanner", "AdditionalLocations", "")) ? 1 : 0;
            var deepScan = 1;
            // Shift binds tighter than OR, so the result is bit 0 plus 2: 3 for an empty setting,
            // 2 otherwise.
            return additionalLocations | deepScan << 1;
        }
    }
}
