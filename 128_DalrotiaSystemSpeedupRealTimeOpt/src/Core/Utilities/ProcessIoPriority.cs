/*
 * I/O priority levels, ordered from VeryLow (0) to Critical (4).
 */
namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public enum ProcessIoPriority : uint
    {
        VeryLow = 0,
        Low = 1,
        Normal = 2,
        High = 3,
        Critical = 4
    }
}
