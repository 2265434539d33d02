using System.Diagnostics;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Verifies if a process is authorized to use core resources.
    /// </summary>
    public interface IProcessAuthorizationService
    {
        /// <summary>
        /// Checks if a process is authorized to use core resources.
        /// </summary>
        /// <returns>TRUE if the process is authorized, FALSE otherwise.</returns>
        bool IsProcessAuthorized(Process process);
    }
}
