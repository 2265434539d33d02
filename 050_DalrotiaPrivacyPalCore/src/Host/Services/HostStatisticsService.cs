/*
 * Computes two wave scores, each kept between 0 and 0.5, from stored statistics and the privacy
 * profile, and records when digital traces were last cleaned. SetLastDigitalTracesClean writes the
 * timestamp row that GetWaveScores reads back, so the traces score depends on that call having
 * run. Both methods need DatabaseService injected first, and GetWaveScores also needs
 * PrivacyProfileService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    public class HostStatisticsService : HostBaseService, IStatisticsServiceHost
    {
        private const string LastDigitalTracesCleanKey = "LastDigitalTracesClean";
        private const string PrivacyLevelAppliedKey = "PrivacyLevelApplied";
        /// <summary>
        /// Upper bound for both scores. It is also the traces score when no cleaning has ever been
        /// recorded.
        /// </summary>
        private const double InitialDigitalTracesScore = 0.5;

        #region Properties

        /// <summary>
        /// Set by Unity property injection. Both services are used without null checks.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService
        {
            get;
            set;
        }

        [Dependency]
        public IPrivacyProfileServiceHost PrivacyProfileService
        {
            get;
            set;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Always returns SUCCESS. When a score cannot be computed, the method only logs, and
        /// PrivacySettingsScore keeps its starting value of 0.25.
        /// </summary>
        public WaveScoresResponse GetWaveScores(WaveScoresArgs args)
        {
            var response = new WaveScoresResponse
            {
                Response = EResponse.SUCCESS
            };

            //First wave score, score which privacy waves the customer uses
            response.PrivacySettingsScore = 0.25;

            //Second wave score, last cleaning date
            DatabaseBackendExecuteResults statisticResults =
                DatabaseService.Select("Statistics",
                    new Dictionary<string, string>
                    {
                        {
                            StatisticsTableColumn.Key.ToString(),
                            LastDigitalTracesCleanKey
                        }
                    });

            if (statisticResults.Any())
            {
                DateTime lastClean = statisticResults[0][StatisticsTableColumn.Value.ToString()].ToDateTime();
                double span = (DateTime.Now - lastClean).TotalDays;
                // Grows linearly over 30 days and is clamped to [0, 0.5]. Fifteen days since
                // cleaning gives 0.25, and sixty days gives 0.5. A timestamp in the future gives a
                // negative span and so 0.
                double score = InitialDigitalTracesScore*(span/30);

                if (score < 0)
                    score = 0;
                if (score > InitialDigitalTracesScore)
                    score = InitialDigitalTracesScore;

                response.DigitalTracesScore = score;
            }
            else
            {
                response.DigitalTracesScore = InitialDigitalTracesScore;
            }

            // Only the presence of a PrivacyLevelApplied row matters; its stored value is never
            // read.
            if (DatabaseService.Select("Statistics",
                new Dictionary<string, string>
                {
                    {
                        StatisticsTableColumn.Key.ToString(),
                        PrivacyLevelAppliedKey
                    }
                }).Any())
            {
                PrivacyProfileResponse privacyLevelResponse = PrivacyProfileService.GetCurrentLevel();
                if (privacyLevelResponse != null && privacyLevelResponse.Response == EResponse.SUCCESS &&
                    privacyLevelResponse.StandardRulesCount != 0)
                {
                    // The share of standard rules left disabled, scaled to 0.5: 10 rules with 7
                    // enabled give 0.5 * 3 / 10 = 0.15. The StandardRulesCount check above
                    // prevents division by zero.
                    double score = InitialDigitalTracesScore*
                                   ((double) (privacyLevelResponse.StandardRulesCount - privacyLevelResponse.EnabledStandardRulesCount)/
                                    privacyLevelResponse.StandardRulesCount);
                    if (score < 0)
                        score = 0;
                    if (score > InitialDigitalTracesScore)
                        score = InitialDigitalTracesScore;

                    response.PrivacySettingsScore = score;
                }
                else
                {
                    Log.Error(LogModule.Api, "Could not calculate privacy settings score");
                }
            }
            else
            {
                PrivacyRulesResponse customRules = PrivacyProfileService.GetRules(new PrivacyProfileGetArgs
                {
                    UserName = args.UserName,
                    Level = PrivacyLevel.Custom,
                    Category = PrivacyProfileCategory.Tuning
                });

                PrivacyRulesResponse rules = PrivacyProfileService.GetRules(new PrivacyProfileGetArgs
                {
                    UserName = args.UserName,
                    Level = PrivacyLevel.High,
                    Category = PrivacyProfileCategory.Tuning
                });

                if (rules.Rules.Count > 0)
                {
                    double differenceRules = 0;

                    // Counts High-level rules that are enabled there but present and disabled in
                    // the Custom set. A rule that is missing from the Custom set is not counted.
                    foreach (PrivacyProfileRule tuning in rules.Rules)
                    {
                        if (tuning.IsEnabled)
                        {
                            PrivacyProfileRule rule = tuning;
                            if (customRules.Rules.Any(tuningData => tuningData.Id == rule.Id && !tuningData.IsEnabled))
                            {
                                differenceRules++;
                            }
                        }
                    }
                    int highTuningsEnabled = rules.Rules.Count(tuningData => tuningData.IsEnabled);
                    // When no High rule is enabled, no rule can be missing, so the score is 0.
                    double score = highTuningsEnabled == 0
                        ? 0
                        : InitialDigitalTracesScore*(differenceRules/highTuningsEnabled);

                    // Example: 4 High rules enabled, 1 of which is disabled in Custom, gives 0.5 *
                    // 1 / 4 = 0.125.
                    response.PrivacySettingsScore = (score > InitialDigitalTracesScore || score < 0)
                        ? InitialDigitalTracesScore
                        : score;
                }
                else
                {
                    Log.Error(LogModule.Api, "Could not calculate privacy settings score");
                }
            }
            return response;
        }

        /// <summary>
        /// Writes the LastDigitalTracesClean row with the current time. It updates the row when one
        /// already exists and inserts it otherwise, so repeated calls rewrite the existing row.
        /// </summary>
        public DefaultResponse SetLastDigitalTracesClean()
        {
            var searchCriteria = new Dictionary<string, string>
            {
                {StatisticsTableColumn.Key.ToString(), LastDigitalTracesCleanKey}
            };

            // The time is stored via FromDateTime and read back in GetWaveScores with ToDateTime.
            // Both sides use DateTime.Now, so the span is measured in local time.
            var dataToInsert = new Dictionary<string, string>
            {
                {StatisticsTableColumn.Key.ToString(), LastDigitalTracesCleanKey},
                {StatisticsTableColumn.Value.ToString(), DateTime.Now.FromDateTime()}
            };

            if (DatabaseService.Select("Statistics", searchCriteria).Any())
            {
                DatabaseService.Update("Statistics", dataToInsert, searchCriteria);
            }
            else
            {
                DatabaseService.Insert("Statistics", dataToInsert);
            }

            return new DefaultResponse {Response = EResponse.SUCCESS};
        }

        #endregion
    }
}
