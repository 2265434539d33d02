/*
 * Statistics contract with one call returning wave scores for given arguments.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IStatisticsServiceBase
    {
        WaveScoresResponse GetWaveScores(WaveScoresArgs args);
    }
}
