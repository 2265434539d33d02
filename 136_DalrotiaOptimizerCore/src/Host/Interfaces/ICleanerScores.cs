/*
 * Lets callers add seconds to a since-last-scan counter, or reset it.
 */
namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    public interface ICleanerScores
    {
        void                UpdateSecondsSinceLastScan( int addSeconds );
        void                ResetSecondsSinceLastScan();
    }
}
