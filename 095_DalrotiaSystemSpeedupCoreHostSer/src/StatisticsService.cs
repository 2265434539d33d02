/*
 * Reads cleaner statistics and user-benefit history from the injected database service and packs
 * them into responses. Statistics are key/value rows in CleanerStatistics, read one key at a time
 * through GetStatisticsTableValue, and per-cleaner keys are formed by putting the cleaner name in
 * front of a key. Benefit history comes from UserBenefits rows dated within the last year. When
 * none exist, the history is rebuilt from boot optimizer history or from per-cleaner repair
 * statistics and written back with a bulk insert, so later calls read the stored rows instead.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Host.Database;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.Infrastructure.Database;
    using Microsoft.Practices.Unity;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class StatisticsService : HostBaseService, IStatisticsServiceHost
    {
        /// <summary>
        /// Filled in by the Unity container through property injection; every query in this class
        /// goes through it.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Selects rows whose Key column equals key and parses the first row's Value as a long; no
        /// match returns defaultValue, which every caller here passes as 0 except the product
        /// lookup, which passes LicenseProduct.None.
        /// </summary>
        private long GetStatisticsTableValue(string key, long defaultValue)
        {
            var selectResult = DatabaseService.Select("CleanerStatistics", new Dictionary<string, string> { { "Key", key } });
            if (selectResult.Any())
            {
                return TableHelper.ToLong(selectResult[0]["Value"]);
            }

            return defaultValue;
        }

        /// <summary>
        /// The Checked filter selects the checked-only item and size keys; any other filter selects
        /// the keys for all found items.
        /// </summary>
        private Tuple<string, string> GetLastScanFoundKeys(StatisticsFilter filter)
        {
            if (filter == StatisticsFilter.Checked)
            {
                return Tuple.Create(StatisticsServiceKey.LastScanFoundCheckedItems, StatisticsServiceKey.LastScanFoundCheckedSize);
            }

            return Tuple.Create(StatisticsServiceKey.LastScanFoundItems, StatisticsServiceKey.LastScanFoundSize);
        }

        public StatisticsGetCleanerResponse GetCleaner(StatisticsGetCleanerArgs args)
        {
            var foundKeys = GetLastScanFoundKeys(args.Filter);

            // Boot gets only the last safe boot item count, read from an unprefixed key, and all
            // other response fields keep their defaults.
            if ("Boot".Equals(args.Name))
            {
                return new StatisticsGetCleanerResponse
                {
                    Response = EResponse.Success,
                    LastScanFoundItems = GetStatisticsTableValue(StatisticsServiceKey.LastSafeBootItems, 0)
                };
            }

            // Scan fields use keys prefixed with args.Name, but repair fields use unprefixed keys,
            // so every cleaner name sees the same repair values. LastScanCheckedItems always reads
            // the checked-items key, whatever the filter. A canceled flag is true only when the
            // stored value is exactly 1.
            return new StatisticsGetCleanerResponse
            {
                Response = EResponse.Success,
                LastScanTimestamp = TimestampHelper.UnixTimestampToDateTime(GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanTimestamp, 0)),
                LastScanCanceled = GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanCanceled, 0) == 1,
                LastScanFoundItems = GetStatisticsTableValue(args.Name + foundKeys.Item1, 0),
                LastScanFoundSize = GetStatisticsTableValue(args.Name + foundKeys.Item2, 0),
                LastScanProduct = (LicenseProduct)GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanProduct, (long)LicenseProduct.None),
                LastScanCheckedItems = GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanFoundCheckedItems, 0),
                LastRepairTimestamp = TimestampHelper.UnixTimestampToDateTime(GetStatisticsTableValue(StatisticsServiceKey.LastRepairTimestamp, 0)),
                LastRepairCanceled = GetStatisticsTableValue(StatisticsServiceKey.LastRepairCanceled, 0) == 1,
                LastRepairRepairedItems = GetStatisticsTableValue(StatisticsServiceKey.LastRepairRepairedItems, 0),
                LastRepairRepairedSize = GetStatisticsTableValue(StatisticsServiceKey.LastRepairRepairedSize, 0)
            };
        }

        public StatisticsGetTotalResponse GetTotal()
        {
            return new StatisticsGetTotalResponse
            {
                Response = EResponse.Success,
                TotalCleanerRepairedSize = GetStatisticsTableValue(StatisticsServiceKey.TotalRepairRepairedSize, 0),
                TotalCleanerIssuesSolved = GetStatisticsTableValue(StatisticsServiceKey.TotalRepairIssuesSolved, 0),
                JunkPrivacyDataRemoved = GetStatisticsTableValue(StatisticsServiceKey.TotalJunkPrivacyDataRemoved, 0),
                RegistryIssuesSolved = GetStatisticsTableValue(StatisticsServiceKey.TotalRegistryIssuesSolved, 0),
                JunkPrivacyIssuesRemoved = GetStatisticsTableValue(StatisticsServiceKey.TotalJunkPrivacyIssuesRemoved, 0)
            };
        }

        /// <summary>
        /// Keeps the last nLastItems entries in their original order: 7 items with nLastItems 3
        /// skips 4 and returns the final 3, while nLastItems at or above the count returns
        /// everything.
        /// </summary>
        private List<T> GetLastItems<T>(List<T> items, int nLastItems)
        {
            return items.Skip(Math.Max(0, items.Count - nLastItems)).ToList();
        }

        public StatisticsGetBenefitsResponse GetBenefits(StatisticsGetBenefitsArgs args)
        {
            // Filters on the requested benefit type, and passes the Date entry as a comparison
            // expression against a cutoff one year before now rather than as a plain value to
            // match.
            var selectResult = DatabaseService.Select("UserBenefits",
                new Dictionary<string, string>
                {
                    { UserBenefitsColumn.Type.ToString(), ((int)args.UserBenefit).ToString() },
                    { UserBenefitsColumn.Date.ToString(), $"? > '{TableHelper.FromDateTime(DateTime.Now.AddYears(-1), false)}'" }
                });

            var values = selectResult.Select(item =>
            {
                return new StatisticsBenefitItem
                {
                    Value = TableHelper.ToLong(item["Value"]),
                    Date = TableHelper.ToDateTime(item["Date"])
                };
            }).ToList();

            // If values exists just return it
            if (values.Any())
            {
                // GetLastItems keeps the tail of the list in the order the database returned it.
                values = GetLastItems(values, args.MaxItemsCount);
            }
            else
            {
                // The list is passed by ref because the helper may replace it with a new list, not
                // only add to it.
                UpdateBenefitsFromCleanerStatistics(args.UserBenefit, args.MaxItemsCount, ref values);
            }

            return new StatisticsGetBenefitsResponse()
            {
                Items = values
            };
        }

        /// <summary>
        /// Builds benefit items for the past year from other tables and saves them to UserBenefits;
        /// nothing is written if no items result.
        /// </summary>
        private void UpdateBenefitsFromCleanerStatistics(UserBenefit userBenefit, int maxItemsCount, ref List<StatisticsBenefitItem> values)
        {
            if (userBenefit == UserBenefit.Time)
            {
                //time benefit processing for boot optimizer only
                var selectResult = DatabaseService.Select("BootOptimizerHistory",
                new Dictionary<string, string>
                {
                    { BootOptimizerHistoryTableColumn.Date.ToString(), $"? > '{TableHelper.FromDateTime(DateTime.Now.AddYears(-1), false)}'" }
                });
                // lastTime starts at 0, so the first row never yields a benefit, and it is updated
                // on every row, optimized or not. Example: boot times 60, then 45 (optimized),
                // then 50 give one item worth 15.
                var lastTime = 0;
                foreach (var item in selectResult)
                {
                    var newTime = TableHelper.ToInt(item["BootTime"]);
                    if (TableHelper.ToBool(item["Optimized"]) && newTime < lastTime)
                    {
                        values.Add(new StatisticsBenefitItem { Date = TableHelper.ToDateTime(item["Date"]), Value = (lastTime - newTime) });
                    }

                    lastTime = newTime;
                }

                if (values.Any())
                {
                    // Only this branch trims to maxItemsCount before saving; the other branch
                    // saves every grouped item, and GetBenefits does not trim rebuilt items
                    // either.
                    values = GetLastItems(values, maxItemsCount);
                }
            }
            else
            {
                // Size reads the repaired-size key; any other non-time benefit reads the
                // repaired-item count.
                var statisticsServiceKey = (userBenefit == UserBenefit.Size ? StatisticsServiceKey.LastRepairRepairedSize : StatisticsServiceKey.LastRepairRepairedItems);
                Array enums = Enum.GetValues(typeof(CleanerName));
                // Each enum value is turned into its name by string concatenation to build the
                // key. A cleaner is skipped when its value is zero or its repair date is not
                // strictly later than one year before today.
                foreach (var eachCleanerName in enums)
                {
                    var value = GetStatisticsTableValue(eachCleanerName + statisticsServiceKey, 0);
                    var date = TimestampHelper.UnixTimestampToDateTime(GetStatisticsTableValue(eachCleanerName + StatisticsServiceKey.LastRepairTimestamp, 0));
                    if (value > 0)
                    {
                        if (date.Date > DateTime.Today.AddYears(-1))
                        {
                            values.Add(new StatisticsBenefitItem { Value = value, Date = date.Date });
                        }
                    }
                }

                // Repairs by several cleaners on the same day merge into one item holding their
                // sum, and the list is then put in ascending date order.
                values = values.GroupBy(a => a.Date).Select(b => new StatisticsBenefitItem { Value = b.Sum(c => c.Value), Date = b.Key }).ToList();
                values.Sort(delegate (StatisticsBenefitItem a, StatisticsBenefitItem b)
                {
                    return a.Date > b.Date ? 1 : -1;
                });
            }

            // Returning before any insert leaves UserBenefits empty for this type, so the next
            // call tries the rebuild again.
            if (!values.Any())
                return;

            // Each item becomes one row holding the benefit type, value and date, and all rows go
            // to the database in a single bulk insert.
            var valuesSet = new List<Dictionary<string, string>>();
            foreach (var benefitItem in values)
            {
                var values2 = new Dictionary<string, string>
                {
                    { UserBenefitsColumn.Type.ToString(), ((int)userBenefit).ToString() },
                    { UserBenefitsColumn.Value.ToString(), benefitItem.Value.ToString() },
                    { UserBenefitsColumn.Date.ToString(), TableHelper.FromDateTime(benefitItem.Date, false) }
                };

                valuesSet.Add(values2);
            }

            DatabaseService.BulkInsert("UserBenefits", valuesSet);
        }
    }
}
