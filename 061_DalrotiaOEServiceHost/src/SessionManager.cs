/*
 * Tracks Windows logon sessions, caching one Session object per session id and deciding which
 * session is active. Initialize and OnSessionChange ask the session helper for the active session
 * id, look up or create its Session, and raise ActiveSessionChanged when a valid session appears
 * that differs by reference from the last one announced. LogOn and LogOff are raised for logon,
 * unlock and logoff; a logged-off session is invalidated and removed from the cache. Because
 * cached instances are reused, comparing references is what detects a change of active session.
 */
using ITokenStorage = Dalrotia.OE.WinCore.Interface.ITokenStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [System.ComponentModel.Composition.Export(typeof(ISessionManager))]
    public class SessionManager : ISessionManager
    {       
        private readonly ISessionHelper sessionHelper;
        private readonly ITokenStorage tokenStorage;
        /// <summary>
        /// The session most recently announced through ActiveSessionChanged; it is compared by
        /// reference, not by id.
        /// </summary>
        private Session activeSession;

        /// <summary>
        /// Cache of Session objects by session id, and also the lock object. Reusing the cached
        /// instances is what makes the ReferenceEquals checks meaningful.
        /// </summary>
        internal readonly Dictionary<int, Session> Sessions = new Dictionary<int, Session>();
                
        [System.ComponentModel.Composition.ImportingConstructor]
        public SessionManager(ISessionHelper sessionHelper)
        {
            tokenStorage = FileTokenStorage.CreateBackendTokenStorage();
            this.sessionHelper = sessionHelper;
        }

        public event EventHandler<ActiveSessionChangedEventArgs> ActiveSessionChanged;
        public event EventHandler<SessionChangedEventArgs> LogOn;
        public event EventHandler<SessionChangedEventArgs> LogOff;

        public List<Session> GetAllSessions()
        {
            lock (Sessions)
            {
                return Sessions.Values.ToList();
            }
        }

        /// <summary>
        /// Queries SessionUtils directly, without the cache or the session helper used when
        /// sessions are created.
        /// </summary>
        public List<uint> GetActiveSessions()
        {
            return SessionUtils.GetActiveSessions();
        }

        public string GetUserSidBySessionId(int sessionId)
        {
            return SessionUtils.GetUserSidBySessionId(sessionId);
        }

        public Session GetSessionByUserSid(string userSid)
        {
            lock (Sessions)
            {
                return Sessions.Where(session => session.Value.UserSid == userSid).Select(session => session.Value).FirstOrDefault();
            }
        }

        public void Initialize()
        {
            var activeSession = GetActiveSession();
            sessionHelper.LogUserNameAndSessionId(activeSession.SessionId, SessionChangeReason.SessionLogon);
            // Fires only when the active session is valid and not already announced, so calling
            // Initialize twice for the same session raises nothing the second time.
            if (IsNoSessionChangeFiredBefore(activeSession))
            {
                FireActiveSessionChangeAndSetActiveSession(activeSession);
            }
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
            sessionHelper.LogUserNameAndSessionId(sessionId, reason);

            var activeSession = GetActiveSession();
            // A session cached before its user SID was available gets a second chance here;
            // filling in the SID forces ActiveSessionChanged below even when the reference is
            // unchanged.
            var userSidWasEmpty = UpdateEmptyUserSid(activeSession);
            if (reason == SessionChangeReason.SessionLogoff)
            {
                var loggedOffSession = GetSession(sessionId);
                // LogOff is raised before the session is invalidated and removed, so handlers
                // still see it as it was. The active session is then announced regardless of
                // whether it is the same object as before.
                LogOff.SafeInvoke(this, new SessionChangedEventArgs(loggedOffSession));
                loggedOffSession.Invalidate();
                lock (Sessions)
                {
                    Sessions.Remove(loggedOffSession.SessionId);
                }
                FireActiveSessionChangeAndSetActiveSession(activeSession);
                return;
            }

            // Other reasons, such as lock or remote connect, raise neither LogOn nor LogOff but
            // can still change the active session below.
            if ((reason == SessionChangeReason.SessionLogon) || (reason == SessionChangeReason.SessionUnlock))
            {
                LogOn.SafeInvoke(this, new SessionChangedEventArgs(GetSession(sessionId)));
            }

            if (userSidWasEmpty || IsSessionChanged(activeSession))
            {
                FireActiveSessionChangeAndSetActiveSession(activeSession);
            }
        }

        private bool UpdateEmptyUserSid(Session session)
        {
            if (!string.IsNullOrEmpty(session.UserSid))
            {
                return false;
            }

            // The freshly built session is used only to read its SID; it is not cached.
            var newSession = CreateSession(session.SessionId);
            if (string.IsNullOrEmpty(newSession.UserSid))
            {
                return false;
            }

            session.UserSid = newSession.UserSid;
            // Validity is recomputed with the new SID, so any session id other than -1 becomes
            // valid at this point.
            session.IsValid = IsSessionValid(session.SessionId, session.UserSid);
            return true;
        }

        private bool IsSessionChanged(Session session)
        {
            return !ReferenceEquals(session, activeSession) && session.IsValid;
        }

        private bool IsNoSessionChangeFiredBefore(Session session)
        {
            return session.IsValid && !ReferenceEquals(session, activeSession);
        }

        private void FireActiveSessionChangeAndSetActiveSession(Session newSession)
        {
            ActiveSessionChanged.SafeInvoke(this, new ActiveSessionChangedEventArgs(newSession));
            activeSession = newSession;
        }

        public Session GetActiveSession()
        {
            var sessionId = sessionHelper.GetActiveSessionId();
            return GetSession(sessionId);
        }

        /// <summary>
        /// Used for id -1 on NT: the Session cached under id 0 receives the well-known LocalSystem
        /// SID and is returned, so the same instance ends up stored under both -1 and 0. Validity
        /// is only cleared when no token is stored; it is never set to true here.
        /// </summary>
        private Session CreateLocalSystemSession()
        {
            var localSystemSession = GetSession(0);
            localSystemSession.UserSid = "S-1-5-18";
            if (!IsUserLoggedIn())
            {
                localSystemSession.IsValid = false;
            }
            return localSystemSession;
        }
        
        private bool IsUserLoggedIn()
        {
            return !string.IsNullOrEmpty(tokenStorage.LoadToken());
        }

        /// <summary>
        /// Lookup and insertion happen under one lock, so concurrent callers share one instance per
        /// id; the lock is re-entrant, which CreateLocalSystemSession relies on for its nested
        /// GetSession(0).
        /// </summary>
        private Session GetSession(int sessionId)
        {
            lock (Sessions)
            {
                Session session;

                if (!Sessions.TryGetValue(sessionId, out session))
                {
                    session = CreateSession(sessionId);
                    Sessions.Add(sessionId, session);
                }
                return session;
            }
        }

        private Session CreateSession(int sessionId)
        {
            if ((sessionHelper.GetOsType() == OsType.NT) && (sessionId == -1))
            {
                return CreateLocalSystemSession();
            }

            var userSid = sessionHelper.GetUserSidBySessionId(sessionId);
            return new Session(userSid, sessionId, IsSessionValid(sessionId, userSid));
        }

        /// <summary>
        /// For example, id 3 with a non-empty SID is valid, while id -1 with any SID, or id 3 with
        /// an empty SID, is not.
        /// </summary>
        private bool IsSessionValid(int sessionId, string userSid)
        {
            return ((sessionId != -1) && !string.IsNullOrEmpty(userSid));
        }
    }
}
