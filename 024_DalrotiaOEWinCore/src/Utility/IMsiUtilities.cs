using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// This interface represents a MSIHandler
    /// </summary>
    public interface IMsiUtilities
    {
        /// <summary>
        /// Test if another msiexec process than the current one is running.
        /// </summary>
        /// <returns>true if an other msiexec process is currently running.false otherwise</returns>
        /// <exception cref="System.Security.SecurityException">
        /// Enumerating the processes is not allowed.
        /// </exception>
        [SuppressMessage("Microsoft.Security",
            "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        bool IsAnotherMsiCurrentlyRunning();
    }
}
