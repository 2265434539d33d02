/*
 * Keeps a running count of seconds since the last scan as a row in the CleanerStatistics table,
 * keyed by StatisticsServiceKey.SecondsSinceLastScan. GetValue reads the first matching row and
 * falls back to a default. Update adds to the stored value and Reset writes zero.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;


namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class CleanerScores : ICleanerScores
    {
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// With no matching row the default comes back; a row whose Value is 120 yields 120.
        /// </summary>
        private long GetValue(string key, long defaultValue)
        {
            var val = defaultValue;
            var dbRes = DatabaseService.Select("CleanerStatistics", new Dictionary<string, string>()
            {
                {"Key", key}
            });

            if (dbRes.Any())
            {
                val = TableHelper.ToLong(dbRes[0]["Value"]);
            }

            return val;
        }

        public void UpdateSecondsSinceLastScan(int addSeconds)
        {
            // Zero or negative amounts are ignored, so the count only grows until Reset. For
            // example, 120 stored plus 30 writes 150.
            if (addSeconds <= 0) return;

            var seconds = GetValue(StatisticsServiceKey.SecondsSinceLastScan, 0);

            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.SecondsSinceLastScan, seconds + addSeconds);
        }

        public void ResetSecondsSinceLastScan()
        {
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.SecondsSinceLastScan, 0);
        }

    }
}
