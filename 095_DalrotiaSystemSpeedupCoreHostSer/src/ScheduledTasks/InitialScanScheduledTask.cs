/*
 * Runs once, one second after construction, and decides at start time whether any scanner still
 * needs a first scan. It prunes the `_scanners` list it inherits, dropping each Clean-capable
 * scanner whose statistics show both a score other than -1 and a last-scan time after the Unix
 * epoch. `GetScannerStartArgs` returns null when nothing is left. Otherwise it returns
 * low-priority, manual, non-forced start args for the guessed active user session.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    /// <summary>
    ///   Initial scan scheduled task on Boot
    /// </summary>
    public class InitialScanScheduledTask : ScanScheduledTaskBase
    {
        public InitialScanScheduledTask(IUnityContainer container)
            : base(container)
        {
            Container = container;
            Name = "InitialScan";
            TaskType = ScheduledTaskType.RunOnce;
            // Because the task is `RunOnce`, this time is used only once, then rounded to seconds
            // by the scheduler.
            FirstRunDateTime = DateTime.Now.AddSeconds(1);
        }

        /// <summary>
        ///   Checks if initial scan was already performed and removes it from Scanners list
        /// </summary>
        private bool InitialScanNeeded()
        {
            // Without a statistics service no scanner is removed, so the result depends only on
            // whether `_scanners` already has entries.
            if (Container.IsRegistered<IStatisticsService>())
            {
                // Timestamp 0 is the Unix epoch, so a last-scan time at or before it counts as
                // never scanned.
                var timestampEpoch = TimestampHelper.UnixTimestampToDateTime(0);

                foreach (var scanner in GlobalDefinitions.SupportedScanners)
                {
                    // Scanners without Clean mode are never removed here, so any of them already
                    // in `_scanners` keeps the scan needed.
                    if (!scanner.SupportsMode(CleanerInfoSupportedModes.Clean))
                    {
                        Log.Verbose(LogModule.Host,
                            "Initial scan needed check: Skipping " + scanner.Name);
                        continue;
                    }

                    // The filter combines the Manual and Auto flags, cast to `StatisticsFilter`.
                    var response = Container.Resolve<IStatisticsService>().GetCleaner(
                        new StatisticsGetCleanerArgs
                            {
                                Name = scanner.Name,
                                Filter = (StatisticsFilter)(RepairItemsToRepair.Manual | RepairItemsToRepair.Auto)
                            });
                    // Both conditions must hold before a scanner is removed: a score of -1 alone,
                    // or an epoch timestamp alone, keeps it.
                    if ((response.LastScore != -1) && (response.LastScanTimestamp > timestampEpoch))
                    {
                        // Initial scan was once performed for this scanner, hence no need 
                        // to perform again
                        _scanners.Remove(_scanners.FirstOrDefault(item => item == Container.Resolve<IScannerServiceCommunication>(scanner.Name)));
                    }
                }
            }

            // Decide to be run or not
            return _scanners.Any();
        }

        /// <summary>
        ///   Get scanner start args
        /// </summary>
        protected override ScannerStartScanArgs GetScannerStartArgs()
        {
            // `InitialScanNeeded` changes `_scanners`, so it must run before the start args are
            // built.
            if (!InitialScanNeeded())
            {
                Log.Verbose(LogModule.Host, "No scheduled initial first scan needed");
                return null;
            }

            Log.Verbose(LogModule.Host, "Performing scheduled initial first scan");
            return new ScannerStartScanArgs
                {
                    Priority = ScannerStartPriority.Low,
                    SessionId = GuessActiveUserSessionId(),
                    Type = ScannerStartType.Manual,
                    Force = false,
                };
        }
    }
}
