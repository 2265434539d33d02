using System.ServiceProcess;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Provides some static stuff to avoid PInvoke in all usejobs.
    /// </summary>
    public interface ISessionHelper
    {
        /// <summary>
        /// Active user sessionId
        /// </summary>
        /// <returns>sessionId</returns>
        // ReSharper disable once InconsistentNaming
        int GetActiveSessionId();

        /// <summary>
        /// Return the Sid belonging to a session
        /// </summary>
        /// <param name="sessionId">the session</param>
        /// <returns>Sid to the session or null if no session with that id exists</returns>
        // ReSharper disable once InconsistentNaming
        string GetUserSidBySessionId(int sessionId);

        /// <summary>
        /// Logs the sessionId
        /// </summary>
        /// <param name="sessionId">the session id</param>
        /// <param name="reason">the reason of the change</param>
        void LogUserNameAndSessionId(int sessionId, SessionChangeReason reason);

        /// <summary>
        /// Returns the OsType of the machine we are running on
        /// </summary>
        /// <returns>Could be all types</returns>
        OsType GetOsType();
    }
}
