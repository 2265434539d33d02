/*
 * Launches processes and returns each one as an IProcess, not a System.Diagnostics.Process. Two
 * overloads target a user session.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    using System.Diagnostics;

    #endregion

    public interface IProcessStarter
    {
        IProcess Start(string fileName, string arguments);

        IProcess Start(ProcessStartInfo startInfo);

        /// <summary>
        /// Adds an enableRaisingEvents flag to the ProcessStartInfo overload.
        /// </summary>
        IProcess Start(ProcessStartInfo startInfo, bool enableRaisingEvents);

        IProcess StartInUserSession(string fileName, string arguments);

        /// <summary>
        /// Unlike StartInUserSession, the caller passes the target session id explicitly.
        /// </summary>
        IProcess DebugInUserSession(string fileName, string arguments, int sessionId);
    }
}
