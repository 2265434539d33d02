/*
 * Builds low-priority, unforced SmartScan arguments for the current process's session. It also
 * keeps the next run time in step with a value persisted in the CleanerStatistics table.
 * UpdateNextRunDateTime moves the run time forward past now, then reconciles it with the stored
 * timestamp, writing back only when the computed time wins.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using System;
using System.Diagnostics;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public class NormalScanScheduledTask : ScanScheduledTaskBase
    {
        protected override ScannerStartScanArgs GetScannerStartArgs()
        {
            return new ScannerStartScanArgs
            {
                Priority = ScannerStartPriority.Low,
                SessionId = Process.GetCurrentProcess().SessionId,
                Type = ScannerStartType.SmartScan,
                Force = false
            };
        }


        public void UpdateNextRunDateTime()
        {
            // MinValue means no next run has been set yet, so the schedule starts from
            // FirstRunDateTime.
            if (NextRunDateTime == DateTime.MinValue)
            {
                NextRunDateTime = FirstRunDateTime;
            }

            // The period is added until the time is in the future. For example, with Period 60 in
            // minutes, a start of 09:00 and now at 11:30, the steps are 10:00, 11:00 and 12:00.
            while (NextRunDateTime < DateTime.Now)
            {
                NextRunDateTime = PeriodInSec ? NextRunDateTime.AddSeconds(Period) : NextRunDateTime.AddMinutes(Period);
            }

            var dbService = Container.Resolve<IDatabaseService>();

            long timestamp;
            DateTime startScan;
            // Only an earlier stored time that is not yet past wins. It is adopted and nothing is
            // written. A later or past stored time is replaced by the computed one.
            if (DbAccessHelper.ReadLongValue(dbService, "CleanerStatistics", StatisticsServiceKey.NextScheduledNormalScan, out timestamp))
            {
                // The stored value is a Unix timestamp in UTC; it is converted to local time to
                // compare with the local NextRunDateTime.
                startScan = TimestampHelper.UnixTimestampToDateTime(timestamp).ToLocalTime();
                if (startScan > NextRunDateTime || startScan < DateTime.Now)
                {
                    startScan = NextRunDateTime;
                }
                else
                {
                    NextRunDateTime = startScan;
                    return;
                }
            }
            else
            {
                startScan = NextRunDateTime;
            }

            // The chosen time is converted back to UTC before being stored, matching how it is
            // read above.
            timestamp = TimestampHelper.DateTimeToUnixTimestamp(startScan.ToUniversalTime());
            DbAccessHelper.WriteLongValue(dbService, "CleanerStatistics", StatisticsServiceKey.NextScheduledNormalScan, timestamp);
        }
    }
}
