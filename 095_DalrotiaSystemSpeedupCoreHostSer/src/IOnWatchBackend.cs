using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public enum OnWatchScanMode
    {
        Full,
        Safe,
        // the host services' (095) names for Safe (mode 1, safe junk only) and Full
        Remove = Safe,
        Scan = Full
    }

    /// <summary>
    /// Invalid is member zero, so default(OnWatchStatisticsSource) is Invalid.
    /// </summary>
    public enum OnWatchStatisticsSource
    {
        Invalid,
        Scan,
        Clean,
    }

    public interface IOnWatchBackend
    {
        List<string> ScanJunk(OnWatchScanMode mode, int sessionId, ref long totalFiles, ref long totalSize);
        bool CleanJunk(List<string> items);
    }
}
