/*
 * Statistics contract for scanner, cleaner, junk, score and total figures, with a disconnect call
 * and an expert mode query.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region Usings.

    using Infrastructure.Communication.Interface;

    #endregion

    #region Statistics Service Interface.

    public interface IStatisticsService
    {
        DefaultResponse Disconnect();

        StatisticsGetScannerInfoResponse GetScannerInfo(StatisticsGetCleanerArgs args);
        /// <summary>
        /// GetScannerInfo and GetCleanerInfo take the same argument type and return the same
        /// response type, so only the method called tells them apart.
        /// </summary>
        StatisticsGetScannerInfoResponse GetCleanerInfo(StatisticsGetCleanerArgs args);

        StatisticsGetJunkStatusResponse GetJunkStatus(StatisticsGetJunkStatusArgs args);

        //  Retrieve all the scanners info.
        StatisticsGetScoresResponse GetScores();
        StatisticsGetCleanerResponse GetCleaner(StatisticsGetCleanerArgs args);
        StatisticsGetTotalResponse GetTotal();
        /// <summary>
        /// Returns DefaultResponse, not the BoolResponse that ISchedulerService uses for its yes/no
        /// queries.
        /// </summary>
        DefaultResponse IsExpertMode();
    }

    #endregion
}
