using System.Diagnostics;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Retrieves a process' integrity level
    /// </summary>
    public interface IProcessIntegrityLevelProvider
    {
        /// <summary>
        /// Retrieves a process' integrity level
        /// </summary>
        /// <returns>The integrity level</returns>
        IntegrityLevel GetProcessIntegrityLevel(Process process);
    }
}
