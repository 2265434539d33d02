/*
 * Gives names to explicit numeric values for general kernel boot events, such as boot type and
 * firmware metrics.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public enum KernelBootGeneral
    {
        SystemTimeChanged = 1,
        StartedAtSystemTime = 12,
        LastShutdownSuccessful = 20,
        BootTypeWas = 27,
        FirmwareBootMetrics = 30,
        BootMGRSpentTimeWaiting = 32
    };
}
