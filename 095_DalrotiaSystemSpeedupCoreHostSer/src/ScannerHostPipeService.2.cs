/*
 * Holds the services a scanner host resolves and decides whether a new scan is needed. Assigning
 * the settings service subscribes to its value changes, and Dispose removes that subscription.
 * Assigning a non-null container calls the OnContainerSet hook. IsScanRequired compares the
 * cleaner's repair and quarantine statistics with current settings, license product and scan mode,
 * and honours a force flag and a logic-mode setting.
 */
using System;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public abstract partial class ScannerHostPipeService : HostBaseService
    {
        #region Service Registry

        public ISettingsServiceHost SettingsService
        {
            get { return _settingsService; }
            // Each assignment of a non-null service subscribes SettingsServiceValueChanged to that
            // service's ValueChanged event.
            set
            {
                _settingsService = value;
                if (_settingsService != null)
                {
                    _settingsService.ValueChanged += SettingsServiceValueChanged;
                }
            }
        }
        public IStatisticsServiceHost StatisticsService { get; set; }
        public IDatabaseService DatabaseService { get; set; }
        public ILicenseServiceHost LicenseService { get; set; }
        public ICleanerScores CleanerScores { get; set; }

        #endregion Service Registry

        public IUnityContainer Container
        {
            get { return _container; }
            // Only a non-null container triggers OnContainerSet, so overrides can rely on
            // Container being set.
            set
            {
                _container = value;
                if (_container != null)
                {
                    OnContainerSet();
                }
            }
        }

        protected virtual void SettingsServiceValueChanged(object sender, SettingsSetArgs e)
        {
            Log.Spam(LogModule.Backend_Cleaner, "SettingsServiceValueChanged: <" + GetType().Name + "> " + e.Key + ":" + e.Section + ":" + e.Value);
        }

        protected virtual void OnContainerSet()
        {
            Log.Spam(LogModule.Backend_Cleaner, "OnContainerSet: <" + GetType().Name + ">");
        }

        protected long GetScanMode()
        {
            // Bit 0 is set when AdditionalLocations is blank, and bit 1 is always set. So the mode
            // is 3 with no extra locations and 2 with some.
            var locations = string.IsNullOrWhiteSpace(ServiceHelper.ReadStrSetting(SettingsService, "Scanner", "AdditionalLocations", "")) ? 1L : 0L;
            const long reapirTandoSuppression = 1;
            return locations + (reapirTandoSuppression << 1);
        }

        protected bool IsScanRequired(ScannerStartScanArgs args)
        {
            var statisticsService = (IStatisticsServiceHost)StatisticsService;

            //get statistics
            var stats =
                statisticsService.GetCleaner(new StatisticsGetCleanerArgs()
                {
                    Name = Name,
                    Filter =
                        RepairItemsToRepair.RepairItemsToRepair_Quarantine |
                        RepairItemsToRepair.RepairItemsToRepair_Repair
                });

            //get parameters
            var scanMode = GetScanMode();
            // Mode 0 always scans and mode 2 never scans unless forced. The default, 1, scans when
            // any rule below is true.
            var startScanLogicMode = ServiceHelper.ReadSetting(SettingsService, "Scanner", "StartScanLogicMode", "1");
            // Measured in minutes: with the default 10, a scan from 15 minutes ago makes rule 0
            // true.
            var scanResultsExpiration = ServiceHelper.ReadSetting(SettingsService, "Scanner", "ScanResultsExpiration", "10");

            //Values to check
            var evalValues = new List<bool>
            {
                ((DateTime.Now.Subtract(stats.LastScanTimestamp).TotalMinutes > scanResultsExpiration)),
                (stats.LastRepairTimestamp.Subtract(stats.LastScanTimestamp).TotalSeconds > 0),
                (stats.LastScanCanceled),
                (stats.LastScanFoundItems == 0),
                (stats.LastScanMode != scanMode),
                (stats.LastScanProduct != ServiceHelper.GetProduct(LicenseService))
            };

            // Rules are logged as 0 to 5: expired results, a repair after the last scan, a
            // cancelled scan, zero items found, a changed scan mode, and a changed product.
            for (var i = 0; i < evalValues.Count; i++)
            {
                Log.Spam(LogModule.Backend_Cleaner, "ScanIsRequired Rule-" + i + ": " + evalValues[i]);
            }

            // The rules and their logging are evaluated before this check, so even forced scans
            // log them.
            if (args.Force || startScanLogicMode == 0)
            {
                return true;
            }
            if (startScanLogicMode == 2)
            {
                return false;
            }

            // Any single true rule is enough to require a new scan.
            return evalValues.Any(item => item);
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Removes the handler added by the SettingsService setter.
            SettingsService.ValueChanged -= SettingsServiceValueChanged;
        }
        #endregion
    }
}
