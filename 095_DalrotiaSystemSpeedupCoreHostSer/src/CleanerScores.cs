/*
 * Keeps a running total of seconds since the last scan in the CleanerStatistics table: increments
 * are read, added and written back under one key, and a reset writes zero.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class CleanerScores : ICleanerScores
    {
        #region Services
        /// <summary>
        /// Filled by Unity property injection; it must be set before any read or write runs.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService
        {
            get;
            set;
        }
        #endregion


        /// <summary>
        /// Takes the first row whose Key matches and converts its Value to long; with no row, the
        /// default comes back.
        /// </summary>
        private long GetValue(string key, long defaultValue)
        {
            var ret = defaultValue;
            var results = DatabaseService.Select("CleanerStatistics", new Dictionary<string, string>
            {
                {"Key", key}
            });
            if (results.Any())
            {
                ret = results[0]["Value"].ToLong();
            }
            return ret;
        }
        public void UpdateSecondsSinceLastScan(int addSeconds)
        {
            // Zero or negative increments are ignored, so only the reset lowers the total.
            if (addSeconds <= 0)
            {
                return;
            }
            // A stored 120 plus 30 writes 150; a missing row counts as 0.
            var newValue = GetValue(StatisticsServiceKey.SecondsSinceLastScan, 0) + addSeconds;
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.SecondsSinceLastScan, newValue);
        }

        public void ResetSecondsSinceLastScan()
        {
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.SecondsSinceLastScan, 0);
        }
    }
}
