namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public interface IActivityLogEntry
    {
        /// <summary>
        /// Invalidate the activity log entry.
        /// </summary>
        void Invalidate();
    }
}
