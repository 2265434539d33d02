/*
 * Reads cleaner and benefit statistics from the database service and shapes them into response
 * objects. Scalar counters are key/value rows in the CleanerStatistics table, read through one
 * helper that falls back to a default when the key is missing. Per-cleaner keys are formed by
 * prefixing the cleaner name to a shared key. Benefit history comes from UserBenefits rows of the
 * past year. When there are none, it is rebuilt from boot history or per-cleaner repair counters
 * and written back to UserBenefits, so later calls read it from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class StatisticsService : HostBaseService, IStatisticsServiceHost
    {
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Selects CleanerStatistics rows whose Key matches and converts the first row's Value to
        /// long; defaultValue is returned only when no row matches.
        /// </summary>
        private long GetStatisticsTableValue(string key, long defaultValue)
        {
            var results = DatabaseService.Select(
                "CleanerStatistics",
                new Dictionary<string, string> { { "Key", key } });

            return results.Any()
                ? TableHelper.ToLong(results[0]["Value"])
                : defaultValue;
        }

        /// <summary>
        /// Picks the pair of item/size keys to read: the checked-only counters for FilterChecked,
        /// the overall counters for every other filter value.
        /// </summary>
        private Tuple<string, string> GetLastScanFoundKeys(StatisticsFilter filter)
        {
            switch (filter)
            {
                case StatisticsFilter.FilterChecked:
                    return Tuple.Create(StatisticsServiceKey.LastScanFoundCheckedItems,
                        StatisticsServiceKey.LastScanFoundCheckedSize);
                default:
                    return Tuple.Create(StatisticsServiceKey.LastScanFoundItems,
                        StatisticsServiceKey.LastScanFoundSize);
            }
        }

        public StatisticsGetCleanerResponse GetCleaner(StatisticsGetCleanerArgs args)
        {
            var keys = GetLastScanFoundKeys(args.Filter);
            // The Boot entry reports only the safe-boot item count, read without a name prefix;
            // every other response field keeps its default.
            if ("Boot".Equals(args.Name))
            {
                return new StatisticsGetCleanerResponse
                {
                    Response = EResponse.Ok,
                    LastScanFoundItems = GetStatisticsTableValue(StatisticsServiceKey.LastSafeBootItems, 0),
                };
            }
            // Scan fields read keys prefixed with the cleaner name, while repair fields read
            // unprefixed keys. A missing timestamp is converted from 0, a missing cancel flag
            // reads as 0 and so false, and a missing product falls back to 2 before the enum cast.
            return new StatisticsGetCleanerResponse
            {
                Response = EResponse.Ok,
                LastScanTimestamp = TimestampHelper.UnixTimestampToDateTime(GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanTimestamp, 0)),
                LastScanCanceled = GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanCanceled, 0) == 1,
                LastScanFoundItems = GetStatisticsTableValue(args.Name + keys.Item1, 0),
                LastScanFoundSize = GetStatisticsTableValue(args.Name + keys.Item2, 0),
                LastScanProduct = (LicenseProduct)GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanProduct, 2),
                LastScanCheckedItems = GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanFoundCheckedItems, 0),
                LastRepairTimestamp = TimestampHelper.UnixTimestampToDateTime(GetStatisticsTableValue(StatisticsServiceKey.LastRepairTimestamp, 0)),
                LastRepairCanceled = GetStatisticsTableValue(StatisticsServiceKey.LastRepairCanceled, 0) == 1,
                LastRepairRepairedItems = GetStatisticsTableValue(StatisticsServiceKey.LastRepairRepairedItems, 0),
                LastRepairRepairedSize = GetStatisticsTableValue(StatisticsServiceKey.LastRepairRepairedSize, 0),
            };
        }

        public StatisticsGetTotalResponse GetTotal()
        {
            return new StatisticsGetTotalResponse
            {
                Response = EResponse.Ok,
                TotalCleanerRepairedSize = GetStatisticsTableValue(StatisticsServiceKey.TotalRepairRepairedSize, 0),
                TotalCleanerIssuesSolved = GetStatisticsTableValue(StatisticsServiceKey.TotalRepairIssuesSolved, 0),
            };
        }

        /// <summary>
        /// Keeps the trailing nLastItems elements in order; e.g. 7 items with nLastItems 5 skip 2
        /// and return the last 5, while a shorter list comes back whole because the skip count is
        /// clamped at 0.
        /// </summary>
        private List<T> GetLastItems<T>( List<T> items, int nLastItems)
        {
            return items.Skip(Math.Max(0, items.Count() - nLastItems)).ToList();
        }

        public StatisticsGetBenefitsResponse GetBenefits(StatisticsGetBenefitsArgs args)
        {
            // Matches rows of the requested benefit type whose Date condition is the string "! >
            // '<date one year ago>'", built from the current time, rather than a plain date value.
            var results = DatabaseService.Select("UserBenefits", new Dictionary<string, string>
                {
                    {UserBenefitsColumn.Type.ToString(), ((int)args.UserBenefit).ToString()},
                    {
                        UserBenefitsColumn.Date.ToString(),
                        string.Format("! > '{0}'", TableHelper.FromDateTime(DateTime.Now.AddYears(-1)))
                    }
                });

            var values = results.Select(item => new StatisticsBenefitItem
            {
                Value = TableHelper.ToLong(item["Value"]),
                Date = TableHelper.ToDateTime(item["Date"])
            }).ToList();

            // Stored benefits are only trimmed; the rebuild runs only when nothing is stored, and
            // it also persists what it builds.
            if (values.Any())
            {
                values = GetLastItems(values, args.MaxItemsCount);
            }
            else
            {
                // if we don't have any db information calculate benefits based on repair statistics
                UpdateBenefitsFromCleanerStatistics(args.UserBenefit, args.MaxItemsCount, ref values);
            }

            return new StatisticsGetBenefitsResponse()
                {
                    Items = values,
                };
        }
        
        /// <summary>
        /// values is passed by ref so that the trimmed, grouped or sorted list assigned here
        /// replaces the caller's list. Whatever it ends up holding is bulk inserted under the given
        /// benefit type.
        /// </summary>
        private void UpdateBenefitsFromCleanerStatistics(UserBenefit userBenefit, int maxItemsCount, ref List<StatisticsBenefitItem> values)
        {
            if (userBenefit == UserBenefit.BootOptimizerBenefit)
            {
                var results = DatabaseService.Select("BootOptimizerHistory", new Dictionary<string, string>
                    {
                        {
                            BootOptimizerHistoryTableColumn.Date.ToString(),
                            string.Format("! > '{0}'", TableHelper.FromDateTime(DateTime.Now.AddYears(-1)))
                        }
                    });

                // Starting at 0 means the first row can never count as a gain, since that would
                // need a boot time below 0.
                var previous = 0;
                foreach (var item in results)
                {
                    var bootTime = TableHelper.ToInt(item["BootTime"]);
                    var optimized = TableHelper.ToBool(item["Optimized"]);
                    // A gain is recorded only for an optimized boot faster than the row read just
                    // before it. For example, boot times 40 then an optimized 30 give a value of
                    // 10, dated at the second row. Every row, gain or not, becomes the next
                    // baseline.
                    if (optimized && bootTime < previous)
                    {
                        values.Add(new StatisticsBenefitItem
                            {
                                Date = TableHelper.ToDateTime(item["Date"]),
                                Value = (previous - bootTime)
                            });
                    }

                    previous = bootTime;
                }

                if (values.Any())
                {
                    values = GetLastItems(values, maxItemsCount);
                }
            }
            else
            {
                // The size benefit reads repaired-size counters; any other non-boot benefit reads
                // repaired-item counters.
                var key = userBenefit == UserBenefit.CleanerSizeBenefit
                    ? StatisticsServiceKey.LastRepairRepairedSize
                    : StatisticsServiceKey.LastRepairRepairedItems;

                // Each cleaner contributes its last repair only when the counter is positive and
                // the repair day is later than one year before today. The date is cut to the day
                // so that the grouping below merges cleaners repaired on the same day into one
                // summed item.
                foreach (CleanerName cleaner in Enum.GetValues(typeof(CleanerName)))
                {
                    var value = GetStatisticsTableValue(cleaner + key, 0);
                    var date =
                        TimestampHelper.UnixTimestampToDateTime(
                            GetStatisticsTableValue(cleaner + StatisticsServiceKey.LastRepairTimestamp, 0));
                    if (value > 0)
                    {
                        if (date.Date > DateTime.Today.AddYears(-1))
                        {
                            values.Add(new StatisticsBenefitItem
                            {
                                Value = value,
                                Date = date.Date
                            });
                        }
                    }
                }

                // group by cleaner dates
                values = values
                    .GroupBy(a => a.Date)
                    .Select(
                        b => new StatisticsBenefitItem {Value = b.Sum(c => c.Value), Date = b.Key})
                    .ToList();

                // After grouping, each date occurs once, so this comparer leaves the items ordered
                // oldest first.
                values.Sort((a, b) => a.Date > b.Date ? 1 : -1);
            }

            // With nothing found, nothing is written, and the next call with an empty UserBenefits
            // result rebuilds again.
            if (!values.Any())
            {
                return;
            }

            // Builds one row per item with the benefit type, its value and a date formatted by the
            // same helper used in the one-year filter.
            var entries = new List<Dictionary<string, string>>();
            foreach (var item in values)
            {
                entries.Add(new Dictionary<string, string>
                    {
                        {UserBenefitsColumn.Type.ToString(), ((int) userBenefit).ToString()},
                        {UserBenefitsColumn.Value.ToString(), item.Value.ToString()},
                        {UserBenefitsColumn.Date.ToString(), TableHelper.FromDateTime(item.Date)}
                    });
            }

            DatabaseService.BulkInsert("UserBenefits", entries);
        }
    }
}
