// The system facts that the software detector and Timing read and no file declares.
namespace Dalrotia.SystemSpeedup.Analyzer.SoftwareDetector
{
    public static class SystemInfo
    {
        public static bool IsOS64Bit() => System.Environment.Is64BitOperatingSystem;
    }
}
