/*
 * Tracks launched processes together with the user SID each one belongs to, so they can be looked
 * up by process id or by user.
 */
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Interface representing a thread-safe collection of controlled processes.
    /// </summary>
    public interface IControlledProcesses
    {
        /// <summary>
        /// Adds a process to the internal list of launched processes.
        /// </summary>
        void Add(IProcess process, string userSid);

        /// <summary>
        /// Checks if a process with specified id was already added.
        /// </summary>
        /// <returns>TRUE if process with specified id exists, FALSE otherwise.</returns>
        bool Contains(int processId);
        /// <summary>
        /// Takes a user SID in the same form as Add; the attribute only silences a code-analysis
        /// naming rule.
        /// </summary>
        bool IsRunningForUser([SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string")] string userSid);
    }
}
