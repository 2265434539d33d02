/*
 * Runs a repeating system-care task that reads thresholds from the "SystemCare" settings section,
 * asks the statistics service how many junk issues and bytes exist, and then either writes an
 * issues file into the user session folder or starts repair through the base class. A licence
 * without the SystemCare feature forces the mode to zero, which takes the file path instead of
 * repair. During a repair, each cleaner that reports completion is recorded in a shared list. When
 * that list matches the supported scanner count, the repaired totals are written to
 * "issues.fixed.inf". Start sets _itemsToRepair before the base class calls GetRepairStartArgs,
 * which reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public class MaintenanceScheduledTask : RepairScheduledTaskBase
    {
        private bool _showPopup;
        /// <summary>
        /// Set in Start from the maintenance mode, and used both as the statistics filter and as
        /// the repair selection.
        /// </summary>
        private RepairItemsToRepair _itemsToRepair;
        /// <summary>
        /// Holds the names of cleaners that have reported completion. Start clears it before each
        /// repair, so counts from an earlier run cannot trigger the final statistics file.
        /// </summary>
        private List<string> _finishedCleaners = new List<string>();

        public MaintenanceScheduledTask(IUnityContainer container)
            : base(container)
        {
            FeatureSection = SettingsSections.SystemCare;
            Name = ScheduledTaskId.MaintenanceTask.ToString();
            TaskType = ScheduledTaskType.Repeat;
            var period = Convert.ToInt32(Defaults.MaintenancePeriod);
            var actualTaskPeriod = GetTaskPeriod(period);
            // GetTaskPeriod can return a value other than the default. When it returns the default
            // unchanged, the value is treated as hours; otherwise it is treated as seconds. For
            // example, 4 unchanged gives Period 240 and a first run 4 hours from now, while 30
            // gives Period 30 with PeriodInSec and a first run 30 seconds from now.
            if (period == actualTaskPeriod)
            {
                Period = 60 * actualTaskPeriod;
                FirstRunDateTime = DateTime.Now.AddHours(actualTaskPeriod);
            }
            else
            {
                PeriodInSec = true;
                Period = actualTaskPeriod;
                FirstRunDateTime = DateTime.Now.AddSeconds(actualTaskPeriod);
            }
        }

        protected override RepairStartRepairArgs GetRepairStartArgs()
        {
            return new RepairStartRepairArgs
                       {
                           ScanWasCanceledBefore = false,
                           PopupRepairResults = ReadSetting(SystemCareKeys.ShowCleanupResults, Defaults.ShowCleanupResults) == 1,
                           ItemsToRepair = _itemsToRepair,
                           OnRepairFinish = OnRepairFinish,
                       };
        }

        private void CreateIssuesInfoFile(string fileName, long issuesCount, long issuesSize)
        {
            const int MaxRetries = 3;
            // Writes the count and the size as two lines. On an IOException it retries up to three
            // attempts, pausing 2 seconds between them. The counter is raised inside the try, so
            // the log shows attempts 1 to 3, and the third failure is rethrown. Other exception
            // types are not retried.
            for (var retryCounter = 0; retryCounter < MaxRetries;)
            {
                try
                {
                    retryCounter++;
                    File.WriteAllText(fileName, string.Format("{0}\r\n{1}", issuesCount, issuesSize));
                    break;
                }
                catch (IOException)
                {
                    Log.Warning(LogModule.HostSettings, "Can't write issues info, attempt " + retryCounter);
                    if (retryCounter < MaxRetries)
                    {
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }

                    throw;
                }
            }
        }

        private void OnRepairFinish(object sender, RepairedEventArgs repairedEventArgs)
        {
            // Duplicate completion events for the same cleaner are ignored, so they cannot push
            // the count to the target early.
            if (!_finishedCleaners.Contains(repairedEventArgs.CleanerName))
            {
                _finishedCleaners.Add(repairedEventArgs.CleanerName);
            }

            Log.Info(LogModule.HostSettings, repairedEventArgs.CleanerName + " repair finished.");

            // Repaired statistics are gathered only once the number of distinct finished cleaner
            // names equals the length of SupportedScanners.
            if (_finishedCleaners.Count == GlobalDefinitions.SupportedScanners.Length)
            {
                long issuesCount;
                long issuesSize;
                // Passing true requests statistics for cleaned items rather than pending ones.
                GetIssuesStatistics(_itemsToRepair, true, out issuesCount, out issuesSize);

                var fileName = Path.Combine(UserModeHelper.FullSessionDir, "issues.fixed.inf");
                CreateIssuesInfoFile(fileName, issuesCount, issuesSize);
            }
        }

        private uint GetMaintenanceMode()
        {
            var maintenanceMode = ReadSetting(SystemCareKeys.MaintenanceMode, Defaults.MaintenanceMode);

            // Check license for cleanup
            var licenseService = Container.Resolve<ILicenseServiceHost>(); // the host's licence service (GetFeature)
            // The mode falls to 0 if no licence service resolves or if the SystemCare feature is
            // anything but True. Start then writes the issues file instead of repairing.
            if (licenseService == null ||
                licenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.SystemCare }).Available !=
                LicenseFeatureAvailable.True)
            {
                Log.Verbose(LogModule.HostSettings, "Maintenance cleanup is disabled");
                maintenanceMode = 0;
            }
            return maintenanceMode;
        }

        public override void Start()
        {
            if (!IsEnabled())
            {
                return;
            }

            try
            {
                var minNumberOfIssues = ReadSetting(SystemCareKeys.MinNumberOfIssues, Defaults.MinNumberOfIssues);
                var minSizeOfJunk = ReadSetting(SystemCareKeys.MinSizeOfJunk, Defaults.MinSizeOfJunk);
                // Converts megabytes to bytes, so a setting of 50 becomes 52,428,800.
                minSizeOfJunk *= (1024 * 1024);
                long issuesCount;
                long issuesSize;
                var maintenanceMode = GetMaintenanceMode();
                // The numeric mode value is cast directly to the repair item flags.
                _itemsToRepair = (RepairItemsToRepair) maintenanceMode;
                GetIssuesStatistics(_itemsToRepair, false, out issuesCount, out issuesSize);
                // The run is skipped only when both the count and the size fall below their
                // minimums. Reaching either one is enough to proceed.
                if (issuesCount < minNumberOfIssues && issuesSize < minSizeOfJunk)
                {
                    return;
                }

                // Mode 0 means no automatic repair, so the issues are only announced through the
                // file.
                _showPopup = maintenanceMode == 0;
                if (_showPopup)
                {
                    // Indicate Issues Found
                    var issuesFilepath = Path.Combine(UserModeHelper.FullSessionDir, "issues.inf");
                    CreateIssuesInfoFile(issuesFilepath, issuesCount, issuesSize);
                }
                else
                {
                    _finishedCleaners.Clear();
                    Log.Info(LogModule.HostSettings, "Start maintenance cleanup, ItemsToRepair = " + _itemsToRepair);
                    base.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.HostSettings, "Can't perform maintenance task, error = " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the stored value parsed as an unsigned integer. A value that fails to parse
        /// falls back to the default, but a default that fails to parse throws from the catch
        /// block.
        /// </summary>
        private uint ReadSetting(string key, string @default)
        {
            var settingsService = Container.Resolve<ISettingsService>();
            var settingsGetResponse = settingsService.GetValue(new SettingsGetArgs {Section = "SystemCare", Key = key, Default = @default});
            try
            {
                return Convert.ToUInt32(settingsGetResponse.Value);
            }
            catch (Exception)
            {
                return Convert.ToUInt32(@default);
            }
        }

        private void GetIssuesStatistics(RepairItemsToRepair filter, bool repaired, out long issuesCount, out long issuesSize)
        {
            var statisticsService = Container.Resolve<IStatisticsService>();
            // The repair flags are cast numerically to the statistics filter, so both enums are
            // read bit for bit.
            var statusResponse = statisticsService.GetJunkStatus(new StatisticsGetJunkStatusArgs {Cleaned = repaired, Filter = (StatisticsFilter)filter});
            issuesCount = statusResponse.Issues;
            issuesSize = statusResponse.Size;
        }
    }
}
