/*
 * Declares the disk arrangements as combinations of Ssd and Hdd, and the health states a drive can
 * report.
 */
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.Optimizer.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Dalrotia.SystemSpeedup.UI.Resources;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public enum DiskOptimizerDiskConstellation
    {
        Ssd,
        Hdd,
        SsdHdd,
        HddSsd
    }

    /// <summary>
    /// Three graded states plus a separate Unknown value.
    /// </summary>
    public enum DiskOptimizerDriveInfoHealth
    {
        Healthy,
        Warning,
        Unhealthy,
        Unknown
    }
}
