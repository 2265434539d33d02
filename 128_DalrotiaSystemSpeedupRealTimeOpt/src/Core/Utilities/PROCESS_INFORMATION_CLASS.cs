/*
 * Numeric codes selecting which kind of process information a native query handles.
 */
namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public enum PROCESS_INFORMATION_CLASS
    {
        ProcessBasicInformation = 0x00,
        ProcessWow64Information = 0x1a,
        ProcessImageFileName = 0x1b,
        ProcessIoPriority = 0x21
    }
}
