/*
 * Contract for adding seconds to, or resetting, a time-since-last-scan counter.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface ICleanerScores
    {
        void UpdateSecondsSinceLastScan(int addSeconds);

        void ResetSecondsSinceLastScan();
    }
}
