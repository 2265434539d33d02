// The logged-on user helpers (first commit lacks the class). Without Windows terminal
// services, the user of this process stands for the logged-on user.
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;

namespace Dalrotia.OE.WinCore
{
    public static class SessionUtils
    {
        /// <summary>
        /// Resolves to the process owner, so the comparisons below set two results of the same
        /// lookup against each other.
        /// </summary>
        public static string GetLoggedOnUserSid()
        {
            return GetProcessOwnerUserSid();
        }

        public static string GetProcessOwnerUserSid()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                try
                {
                    // The SID text is used when there is one, otherwise the account name.
                    return identity.User?.Value ?? identity.Name;
                }
                catch (System.NotImplementedException)
                {
                    return identity.Name; // Mono has no Windows SIDs
                }
            }
        }

        public static WindowsIdentity GetCurrentLoggedOnUser()
        {
            return WindowsIdentity.GetCurrent();
        }

        public static WindowsIdentity GetUserBySid(string userSid)
        {
            // Only the SID of this process's user resolves; any other gives null, and the returned
            // identity is a new object the caller should dispose.
            return userSid == GetProcessOwnerUserSid() ? WindowsIdentity.GetCurrent() : null;
        }

        public static bool HasActiveUserSession()
        {
            // True unless both the SID and the account name are null.
            return GetLoggedOnUserSid() != null;
        }

        public static bool IsProcessUserCurrentActiveUser()
        {
            return GetProcessOwnerUserSid() == GetLoggedOnUserSid();
        }

        public static int GetActiveSessionId()
        {
            // The Windows session of this process, not of a console user.
            return Process.GetCurrentProcess().SessionId;
        }

        public static List<uint> GetActiveSessions()
        {
            // Always a single-element list.
            return new List<uint> { (uint)GetActiveSessionId() };
        }

        /// <summary>
        /// Only this process's session id maps to a SID; any other gives null.
        /// </summary>
        public static string GetUserSidBySessionId(int sessionId)
        {
            return sessionId == GetActiveSessionId() ? GetLoggedOnUserSid() : null;
        }
    }
}
