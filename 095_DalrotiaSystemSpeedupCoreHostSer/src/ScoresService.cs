/*
 * Computes the disk, performance and privacy scores, each from 0 to 100 or -1 when no timestamp is
 * stored. Each score is built from the issue score, size score and timestamp that a cleaner stored
 * in settings, scaled down by the time since the last scan. A long-running loop, started the first
 * time Container is injected, adds elapsed seconds to two persisted counters about once an hour;
 * ResetSecondsSinceLastScan zeroes one of them. Each Get…Score call reloads the three settings of
 * its cleaner into _scores, then passes them with the caps from the constructor to
 * CalcCleanerScore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Provides the disk, performance and privacy scores.
    /// </summary>
    internal class ScoresService : HostPipeService, IScoresService
    {
        private IUnityContainer _container;

        /// <summary>
        /// These fields are static, so all instances share the counters. They are loaded from
        /// settings when the updater starts and written back on each tick.
        /// </summary>
        private static long _totalSystemUpSeconds;

        private static long _secondsSinceLastScan;

        /// <summary>
        /// Holds the latest value read for each score key, paired with the cleaner's timestamp.
        /// ReadCleanerScore overwrites the entries before every calculation.
        /// </summary>
        private readonly Dictionary<string, Tuple<decimal, DateTime>> _scores = 
            new Dictionary<string, Tuple<decimal, DateTime>>();

        /// <summary>
        /// Holds the cap used to normalize each score, which is also the default when a setting is
        /// absent. The keys must match the names ReadCleanerScore builds from the cleaner name.
        /// </summary>
        private readonly Dictionary<string, decimal> _defaultScores = new Dictionary<string, decimal>();

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set { 
                _container = value; 
                // Only the first assignment creates the cancellation source and starts the
                // updater, so setting the container again does not start a second loop.
                // SettingsService must already be set at that point, because the updater reads it
                // at once.
                if (m_cancellationToken == null)
                {
                    m_cancellationToken = new CancellationTokenSource();
                    InitSystemUpTimeUpdater();
                }
            }
        }

        /// <summary>
        /// ScoresService constructor
        /// </summary>
        public ScoresService()
        {
            // A stored value at or above its cap normalizes to 1, the worst case. With the
            // registry size cap of 1, any stored size of 1 or more already reaches it.
            _defaultScores.Add(ScannerKeys.JunkCleanerIssueScore, 30000m);
            _defaultScores.Add(ScannerKeys.JunkCleanerSizeScore, 10737418240m);
            _defaultScores.Add(ScannerKeys.RegistryCleanerIssueScore, 2000m);
            _defaultScores.Add(ScannerKeys.RegistryCleanerSizeScore, 1m);
            _defaultScores.Add(ScannerKeys.PrivacyCleanerIssueScore, 15000m);
            _defaultScores.Add(ScannerKeys.PrivacyCleanerSizeScore, 3221225472m);
        }

        #region Update System Up Time / Seconds Since Last Scan

        private void UpdateSystemUpTime(long intervalMilliseconds)
        {
            // Counts whole seconds only, because integer division drops the remainder; for
            // example, 1500 ms adds 1 s.
            _secondsSinceLastScan += intervalMilliseconds / 1000;
            SettingsService.SetValue(new SettingsSetArgs
                                         {
                                             Section = SettingsSections.Scanner,
                                             Key = ScannerKeys.SecondsSinceLastScan,
                                             Value = _secondsSinceLastScan.ToString()
                                         });
            // Total uptime goes to the General section, while the time since the last scan goes to
            // Scanner.
            _totalSystemUpSeconds += intervalMilliseconds / 1000;
            SettingsService.SetValue(new SettingsSetArgs
                                         {
                                             Section = SettingsSections.General,
                                             Key = ScannerKeys.TotalSystemUpSeconds,
                                             Value = _totalSystemUpSeconds.ToString()
                                         });
        }

        /// <summary>
        /// Resumes both counters from settings, so they carry over across restarts, then starts the
        /// hourly loop. Text that does not parse leaves the counter at 0.
        /// </summary>
        private void InitSystemUpTimeUpdater()
        {
            var response = SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = SettingsSections.Scanner,
                    Key = ScannerKeys.SecondsSinceLastScan,
                    Default = "0"
                });
            long.TryParse(response.Value, out _secondsSinceLastScan);
            response = SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = SettingsSections.General,
                    Key = ScannerKeys.TotalSystemUpSeconds,
                    Default = "0"
                });
            long.TryParse(response.Value, out _totalSystemUpSeconds);

            TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    // One hour in milliseconds.
                    const int interval = 3600000;
                    while (!m_cancellationToken.IsCancellationRequested)
                    {
                        var timeStart = DateTime.Now;
                        // Returns before the hour is up only when cancellation is requested, so
                        // the elapsed time is measured rather than assumed.
                        m_cancellationToken.Token.WaitHandle.WaitOne(interval);
                        var diff = DateTime.Now - timeStart;
                        // Adds the real elapsed time, capped at one hour. After a cancel, the
                        // partial interval is still recorded once before the loop ends.
                        if (diff.TotalMilliseconds < interval)
                        {
                            UpdateSystemUpTime((long)diff.TotalMilliseconds);
                        }
                        else
                        {
                            UpdateSystemUpTime(interval);
                        }
                    }
                }, 
                m_cancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Restarts the time-since-scan counter from zero and persists it, leaving total uptime
        /// untouched. The response always reports Successful with a score of 0.
        /// </summary>
        public ScoresCommandResponse ResetSecondsSinceLastScan()
        {
            _secondsSinceLastScan = 0;
            SettingsService.SetValue(new SettingsSetArgs
                                         {
                                             Section = SettingsSections.Scanner,
                                             Key = ScannerKeys.SecondsSinceLastScan,
                                             Value = _secondsSinceLastScan.ToString()
                                         });

            var response = new ScoresCommandResponse
                               {
                                   Result = ScoresCommandResult.Successful,
                                   Score = 0
                               };
            return response;
        }
        #endregion

        public ScoresCommandResponse GetDiskScore()
        {
            // Refreshes _scores for the keys built from this name. Those keys must equal the
            // ScannerKeys constants read below, or the dictionary lookups throw
            // KeyNotFoundException.
            ReadCleanerScore("JunkCleaner");

            var response = new ScoresCommandResponse
                               {
                                   Result = ScoresCommandResult.Successful,
                                   Score = CalcCleanerScore(
                                       _scores[ScannerKeys.JunkCleanerIssueScore],
                                       _defaultScores[ScannerKeys.JunkCleanerIssueScore],
                                       _scores[ScannerKeys.JunkCleanerSizeScore], 
                                       _defaultScores[ScannerKeys.JunkCleanerSizeScore])
                               };
            return response;
        }

        public ScoresCommandResponse GetPerformanceScore()
        {
            ReadCleanerScore("RegistryCleaner");

            var response = new ScoresCommandResponse
                               {
                                   Result = ScoresCommandResult.Successful,
                                   Score = CalcCleanerScore(
                                       _scores[ScannerKeys.RegistryCleanerIssueScore],
                                       _defaultScores[ScannerKeys.RegistryCleanerIssueScore],
                                       _scores[ScannerKeys.RegistryCleanerSizeScore], 
                                       _defaultScores[ScannerKeys.RegistryCleanerSizeScore])
                               };
            return response;
        }

        public ScoresCommandResponse GetPrivacyScore()
        {
            ReadCleanerScore("PrivacyCleaner");

            var response = new ScoresCommandResponse
                               {
                                   Result = ScoresCommandResult.Successful,
                                   Score = CalcCleanerScore(
                                       _scores[ScannerKeys.PrivacyCleanerIssueScore],
                                       _defaultScores[ScannerKeys.PrivacyCleanerIssueScore],
                                       _scores[ScannerKeys.PrivacyCleanerSizeScore], 
                                       _defaultScores[ScannerKeys.PrivacyCleanerSizeScore])
                               };
            return response;
        }

        /// <summary>
        /// Reads the settings for the given cleaner and stores the values in memory.
        /// </summary>
        /// <param name="cleanerName">Name of the cleaner</param>
        private void ReadCleanerScore(string cleanerName)
        {
            // The default "0" does not parse as a date, so a missing timestamp leaves time at
            // DateTime.MinValue, which CalcCleanerScore turns into -1.
            DateTime time;
            DateTime.TryParse(SettingsService.GetValue(new SettingsGetArgs
                                                           {
                                                               Section = SettingsSections.Scanner,
                                                               Key = cleanerName + "Timestamp",
                                                               Default = "0"
                                                           }).Value,
                              CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
            decimal issueScore = 0;
            // NumberStyles.None accepts digits only. Text with a sign, decimal point, separators
            // or spaces fails, and the score becomes 0. An absent setting falls back to the cap,
            // which normalizes to 1.
            decimal.TryParse(SettingsService.GetValue(new SettingsGetArgs
                                                                   {
                                                                       Section = SettingsSections.Scanner,
                                                                       Key = cleanerName + "IssueScore",
                                                                       Default = _defaultScores[cleanerName + "IssueScore"].ToString(CultureInfo.InvariantCulture)
                                                                   }).Value,
                             NumberStyles.None, CultureInfo.InvariantCulture, out issueScore);
            // The issue and size entries share the same timestamp.
            _scores[cleanerName + "IssueScore"] = new Tuple<decimal, DateTime>(issueScore, time);
            decimal sizeScore = 0;
            decimal.TryParse(SettingsService.GetValue(new SettingsGetArgs
                                                          {
                                                              Section = SettingsSections.Scanner,
                                                              Key = cleanerName + "SizeScore",
                                                              Default = _defaultScores[cleanerName + "SizeScore"].ToString(CultureInfo.InvariantCulture)
                                                          }).Value,
                             NumberStyles.None, CultureInfo.InvariantCulture, out sizeScore);
            _scores[cleanerName + "SizeScore"] =
                new Tuple<decimal, DateTime>(sizeScore, time);
        }

        /// <summary>
        /// Combines a clamped, normalized issue or size value with a factor that shrinks as
        /// _secondsSinceLastScan grows. Only score1's timestamp is checked for the -1 case.
        /// </summary>
        private static int CalcCleanerScore(Tuple<decimal, DateTime> score1, decimal max1, Tuple<decimal, DateTime> score2, decimal max2)
        {
            if (score1.Item2 == DateTime.MinValue)
            {
                return -1;
            }
            // a cleaner score is calculated based on two values:
            // IssueScore or SizeScore, and the time since the last cleaner scan/clean
            // both are normalized, the larger value is taken as the total issue/size score of the PC
            // then we deduct one minus the square root of the total issue/size score 
            // (due to square root, we get a faster decrease of the score at the beginning and a 
            // slower at the end).
            decimal normalized1 = score1.Item1;
            // Each value is clamped to its cap and divided by it, which gives 0 to 1 for the
            // non-negative values the parse allows. The caps must be nonzero.
            if (normalized1 > max1)
            {
                normalized1 = max1;
            }
            normalized1 = normalized1 / max1;
            decimal normalized2 = score2.Item1;
            if (normalized2 > max2)
            {
                normalized2 = max2;
            }
            normalized2 = normalized2 / max2;
            // Worked example: an issue score of 15000 against a cap of 30000 gives 0.5, and a size
            // score of 0 gives 0. The larger value, 0.5, becomes 1 - sqrt(0.5), about 0.293.
            double issueSizeScore = (double)Math.Max(normalized1, normalized2);
            issueSizeScore = 1 - Math.Sqrt(issueSizeScore);

            // The time score depends on the time period since the last scan.
            // The decrease is applying for 140 reboot days.
            double timeInDays = _secondsSinceLastScan / 86400d;
            // Clamping to 0 keeps the time factor at or below its day-0 value.
            if (timeInDays < 0)
            {
                timeInDays = 0;
            }
            // The time factor falls from about 0.9995 at day 0 (0.3 / 0.244 - 0.23) to about 0.011
            // at day 140. From about day 148 on, it is clamped to 0.
            double timeScore = timeInDays / 140 + 0.244;
            timeScore = 0.3 / timeScore - 0.23;
            if (timeScore < 0)
            {
                timeScore = 0;
            }
            issueSizeScore *= timeScore;

            // Worked example: 0.293 × 0.9995 × 100 rounds to 29. The result always lies between 0
            // and 100.
            return (int) Math.Round(issueSizeScore * 100);
        }
    }
}
