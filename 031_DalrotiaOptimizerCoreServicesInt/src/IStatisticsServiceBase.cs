/*
 * Reads cleaner statistics and benefits for the given arguments, and the totals without arguments.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IStatisticsServiceBase
	{
		StatisticsGetCleanerResponse GetCleaner(StatisticsGetCleanerArgs args);

		StatisticsGetTotalResponse GetTotal();

		StatisticsGetBenefitsResponse GetBenefits(StatisticsGetBenefitsArgs args);
	}
}
