namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    using System;
    using System.Collections.Generic;
    using System.ServiceProcess;

    #endregion

    public interface ISessionManager
    {
        event EventHandler<ActiveSessionChangedEventArgs> ActiveSessionChanged;

        event EventHandler<SessionChangedEventArgs> LogOn;

        event EventHandler<SessionChangedEventArgs> LogOff;

        /// <summary>
        /// Used to handle session change Events 
        /// </summary>
        /// <param name="sessionId">SessionId as passed as HandlerEx param</param>
        /// <param name="reason">OnsessionChange Reason as passed as HandlerEx param</param>
        void OnSessionChange(int sessionId, SessionChangeReason reason);

        /// <summary>
        /// Returns one session although several can be active at once; see GetActiveSessions.
        /// </summary>
        Session GetActiveSession();

        /// <summary>
        /// Populates the active sessions and fires a Session changed event (which is not tested). 
        /// </summary>
        void Initialize();

        /// <summary>
        /// Returns uint ids, while OnSessionChange and GetUserSidBySessionId take int, so convert
        /// explicitly.
        /// </summary>
        List<uint> GetActiveSessions();
        Session GetSessionByUserSid(string userSid);

        string GetUserSidBySessionId(int sessionId);
        List<Session> GetAllSessions();
    }
}
