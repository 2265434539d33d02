/*
 * Answers statistics queries by reading per-scanner counters from the statistics table. Each key
 * is the scanner name followed by a key constant, and a missing value reads as 0. GetScannerInfo
 * picks its counter pair through GetLastScanFoundKeys, GetCleanerInfo reads the last repair's
 * counters, and GetJunkStatus sums either of these over many scanners. Scores are not supported,
 * and expert mode is a stored flag.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	using Dalrotia.Optimizer.Common.Tools;
	using Dalrotia.SystemSpeedup.Core.Common.Library;
	using Dalrotia.SystemSpeedup.Core.Host.Database;
	using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
	using Dalrotia.SystemSpeedup.Core.Services.Interface;
	using Dalrotia.SystemSpeedup.Infrastructure.Database;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
	using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;

	public partial class StatisticsService : IStatisticsService
	{
		public ICleanerScores CleanerScores { get; set; }

		#region Service methods

		/// <summary>
		/// Maps the repair filter to the last scan's (item count, size) key pair; any filter not
		/// listed falls back to the unfiltered totals.
		/// </summary>
		private Tuple<string, string> GetLastScanFoundKeys(RepairItemsToRepair filter)
		{
			switch (filter)
			{
				case RepairItemsToRepair.Repair:
					{
						return Tuple.Create(StatisticsServiceKey.LastScanFoundItemsChecked, StatisticsServiceKey.LastScanFoundSizeChecked);
					}
				case RepairItemsToRepair.RepairSafe:
					{
						return Tuple.Create(StatisticsServiceKey.LastScanFoundItemsSafeChecked, StatisticsServiceKey.LastScanFoundSizeSafeChecked);
					}
				case RepairItemsToRepair.RepairUnsafe:
					{
						return Tuple.Create(StatisticsServiceKey.LastScanFoundItemsSafe, StatisticsServiceKey.LastScanFoundSizeSafe);
					}
				case RepairItemsToRepair.RepairDefault:
					{
						return Tuple.Create(StatisticsServiceKey.LastScanFoundItemsDefaultChecked, StatisticsServiceKey.LastScanFoundSizeDefaultChecked);
					}
				case RepairItemsToRepair.RepairDefaultUnsafe:
					{
						return Tuple.Create(StatisticsServiceKey.LastScanFoundItemsDefault, StatisticsServiceKey.LastScanFoundSizeDefault);
					}
				default:
					{
						return Tuple.Create(StatisticsServiceKey.LastScanFoundItems, StatisticsServiceKey.LastScanFoundSize);
					}
			}
		}

		#endregion Service methods

		#region IStatisticsService implementation

		/// <summary>
		/// 119's IStatisticsService (the host's maintenance task asks by that name): the host's statistics hold no connection to close.
		/// </summary>
		public DefaultResponse Disconnect()
		{
			return new DefaultResponse { Response = EResponse.Success };
		}

		public StatisticsGetScannerInfoResponse GetScannerInfo(StatisticsGetCleanerArgs args)
		{
			DateTime lastScanTimestamp = TimestampHelper.UnixTimestampToDateTime(
				GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastScanTimestamp, 0));
			DateTime lastRepairTimestamp = TimestampHelper.UnixTimestampToDateTime(
				GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastRepairTimestamp, 0));
			// A repair newer than the last scan means the scan's findings were handled, so nothing
			// is reported: a scan at 100 and a repair at 200 give 0 issues and size 0. Equal
			// stamps, including both missing as 0, fall through to the stored counts.
			if (lastScanTimestamp < lastRepairTimestamp)
			{
				return new StatisticsGetScannerInfoResponse
				{
					Response = EResponse.Ok,
					Issues = 0,
					Size = 0
				};
			}
			Tuple<string, string> lastScanFoundKeys = GetLastScanFoundKeys(args.Filter);
			return new StatisticsGetScannerInfoResponse
			{
				Response = EResponse.Ok,
				Issues = GetStatisticsTableValue(args.Name + lastScanFoundKeys.Item1, 0),
				Size = GetStatisticsTableValue(args.Name + lastScanFoundKeys.Item2, 0)
			};
		}

		/// <summary>
		/// Reports what the last repair removed; the filter in args plays no part.
		/// </summary>
		public StatisticsGetScannerInfoResponse GetCleanerInfo(StatisticsGetCleanerArgs args)
		{
			return new StatisticsGetScannerInfoResponse
			{
				Response = EResponse.Ok,
				Issues = GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastRepairRepairedItems, 0),
				Size = GetStatisticsTableValue(args.Name + StatisticsServiceKey.LastRepairRepairedSize, 0)
			};
		}

		public StatisticsGetScoresResponse GetScores()
		{
			return new StatisticsGetScoresResponse
			{
				// The scores' calculation (ICleanerScores.CalcDiskScore/CalcPerformanceScore/CalcPrivacyScore) is
				// declared nowhere: the dashboard keeps its default scores.
				Response = EResponse.NotSupported
			};
		}

		public StatisticsGetJunkStatusResponse GetJunkStatus(StatisticsGetJunkStatusArgs args)
		{
			long issues = 0;
			long size = 0;
			// check received scanner names
			if (args.ScannerNames == null)
			{
				// A null list is replaced, on args itself, by the names of all supported scanners.
				args.ScannerNames = new List<string>();
				foreach (CleanerInfoItem cleanerInfo in GlobalDefinitions.SupportedScanners)
				{
					args.ScannerNames.Add(cleanerInfo.Name);
				}
			}
			foreach (string scannerName in args.ScannerNames)
			{
				StatisticsGetCleanerArgs request = new StatisticsGetCleanerArgs { Name = scannerName, Filter = args.Filter };
				// Cleaned selects the last repair's counts; otherwise the last scan's counts for
				// the filter are used.
				StatisticsGetScannerInfoResponse response = args.Cleaned ? GetCleanerInfo(request) : GetScannerInfo(request);
				// Only positive values are added, so a counter of -1 leaves the totals unchanged:
				// 3 and -1 sum to 3.
				if (response.Issues > 0)
				{
					issues += response.Issues;
				}
				if (response.Size > 0)
				{
					size += response.Size;
				}
			}
			Log.Info(LogModule.Service, string.Format("Cleaner statistics: issues = {0}, size = {1}, cleaned = {2}",
				issues, size, args.Cleaned));
			return new StatisticsGetJunkStatusResponse
			{
				Issues = issues,
				Size = size
			};
		}

		/// <summary>
		/// Only a stored flag of exactly 1 counts as expert mode; a missing flag reads as 0 and
		/// yields SecurityViolation.
		/// </summary>
		public DefaultResponse IsExpertMode()
		{
			return new DefaultResponse
			{
				Response = GetStatisticsTableValue(StatisticsServiceKey.ExpertModeFlag, 0) == 1 ? EResponse.Ok : EResponse.SecurityViolation
			};
		}

		#endregion IStatisticsService implementation
	}
}
