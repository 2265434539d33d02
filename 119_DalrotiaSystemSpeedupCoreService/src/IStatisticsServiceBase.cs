/*
 * Statistics contract: cleaner and benefits statistics are read by arguments, and the total
 * without any.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IStatisticsServiceBase
    {
        StatisticsGetCleanerResponse GetCleaner(StatisticsGetCleanerArgs args);

        StatisticsGetTotalResponse GetTotal();

        StatisticsGetBenefitsResponse GetBenefits(StatisticsGetBenefitsArgs args);
    }
}
