/*
 * Base for scanners that Unity builds by property injection: the settings, statistics, database,
 * license and score services arrive through [Dependency] properties. Setting the container
 * property calls OnContainerSet, a hook subclasses can override. It also derives a scan-mode bit
 * mask from the scanner settings.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
    public abstract class ScannerBase
    {
        protected const LogModule LogModules = LogModule.Optimizer;
        private IUnityContainer _container;
        protected CleanerName CleanerName { get; set; }

        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }
        [Dependency]
        public IStatisticsServiceHost StatisticsService { get; set; }
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }
        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }
        [Dependency]
        public ICleanerScores CleanerScores { get; set; }

        /// <summary>
        /// Container must be set whenever loaded from Unity
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            // Assigning null stores it without calling the hook.
            set
            {
                _container = value;
                if (_container != null)
                {
                    OnContainerSet();
                }
            }
        }

        protected virtual void OnContainerSet()
        {
            Log.Spam(LogModules, "OnContainerSet: <" + GetType().Name + ">");
        }

        /// <summary>
        /// Bit 0 is set when the Scanner/AdditionalLocations setting is blank and bit 1 is always
        /// set, so the result is 3 with no additional locations and 2 when some are configured.
        /// </summary>
        protected long GetScanMode()
        {
            var t1 = string.IsNullOrWhiteSpace(ServiceHelper.ReadStrSetting(SettingsService, "Scanner", "AdditionalLocations", "")) ? 1 : 0;
            var t2 = 1 << 1;
            return t1 + t2;
        }
    }
}
