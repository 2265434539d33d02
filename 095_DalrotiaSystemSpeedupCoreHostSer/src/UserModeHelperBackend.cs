/*
 * Keeps one UserModeHelper for the chosen user session and passes per-user queries to it:
 * environment variables, shell folders, user name and path redirection. Setting SessionId to a new
 * value other than -1 creates a new helper. Setting -1 only clears the id. Each query throws until
 * a non-negative session is set. The helper's session-ready callbacks wait on a ManualResetEvent
 * until the setter has finished, then go out through OnSessionReady.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using OnSessionReadyHandler = Dalrotia.SystemSpeedup.Core.Services.Interface.OnSessionReadyHandler;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class UserModeHelperBackend : IUserModeHelperBackend
    {
        /// <summary>
        /// -1 means no session. CheckSessionId rejects any negative value.
        /// </summary>
        private int _sessionId = -1;
        private readonly ManualResetEvent _umhReadyEvent = new ManualResetEvent(false);
        private UserModeHelper _userModeHelper;

        public int SessionId
        {
            get { return _sessionId; }
            set
            {
                if (_sessionId == value)
                {
                    return;
                }

                // Setting -1 clears the id but keeps the old helper object. Queries still cannot
                // reach it, because CheckSessionId throws.
                if (value == -1)
                {
                    _sessionId = value;
                    return;
                }

                // Reset runs before the helper is created, so a callback fired by the new helper
                // waits in WaitOne until _sessionId holds the new value.
                _umhReadyEvent.Reset();

                try
                {
                    _userModeHelper = new UserModeHelper(value, OnSessionReadyCallback);
                    // The id changes only if the constructor succeeds. If it throws, the old
                    // helper and old id both stay, and the exception reaches the caller.
                    _sessionId = value;
                }
                finally
                {
                    // Set runs in finally, so waiting callbacks are released even when creating
                    // the helper failed.
                    _umhReadyEvent.Set();
                }
            }
        }

        public event OnSessionReadyHandler OnSessionReady;

        private void OnSessionReadyCallback(int sessionId)
        {
            _umhReadyEvent.WaitOne();
            Log.Spam(LogModule.UserMode, "UserModeHelperBackend OnSessionReadyCallback: " + _sessionId);

            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a NullReferenceException.
            var onSessionReady = OnSessionReady;
            if (onSessionReady != null)
            {
                // Passes _sessionId, not the callback's own sessionId argument, so listeners get
                // the backend's current session.
                onSessionReady(_sessionId);
            }
        }

        private void CheckSessionId()
        {
            if (_sessionId < 0)
            {
                throw new Exception(string.Format("user session has not been defined {0}", _sessionId));
            }
        }

        public List<int> GetAvailableSessionIds()
        {
            return UserModeHelper.GetAvailableSessionIds();
        }

        public string GetEnvironmentVar(string variable)
        {
            CheckSessionId();
            return _userModeHelper.GetEnvironmentVar(variable);
        }

        public string GetShlVar(Environment.SpecialFolder folder)
        {
            CheckSessionId();
            return _userModeHelper.GetShlVar(folder);
        }

        public string ExpandEnvironmentVariables(string path)
        {
            CheckSessionId();
            return _userModeHelper.ExpandEnvironmentVariables(path);
        }

        public string GetUserName()
        {
            CheckSessionId();
            return _userModeHelper.GetUserName();
        }

        public string RedirectPathToUserProfile(string path)
        {
            CheckSessionId();
            return _userModeHelper.RedirectPathToUserProfile(path);
        }
    }
}
