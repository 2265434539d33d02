/*
 * Holds an immutable pair of a session id string and the bootstrapper action for that session,
 * both fixed by the constructor and exposed read-only.
 */
#region Usings

using System;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public sealed class SessionInfo
    {
        #region Constructors

        public SessionInfo(string sessionId, BootstrapperAction action)
        {
            SessionId = sessionId;
            Action = action;
        }

        #endregion

        #region Properties

        public string SessionId { get; }

        public BootstrapperAction Action { get; }
        
        #endregion
    }

    #endregion
}
