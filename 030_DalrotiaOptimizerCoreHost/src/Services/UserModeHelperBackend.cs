/*
 * Forwards user-session queries, such as environment variables, shell folders and the user name,
 * to a UserModeHelper bound to the session chosen through SessionId. Setting a new non-negative id
 * builds a fresh helper. A manual-reset event holds back the helper's ready callback until that id
 * has been stored. Every query throws until an id of zero or more is set.
 */
using System;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class UserModeHelperBackend : IUserModeHelperBackend
    {
        private UserModeHelper _userModeHelper;
        /// <summary>
        /// Starts unsignalled and is unsignalled again while a helper is being built; the ready
        /// callback blocks on it.
        /// </summary>
        private readonly ManualResetEvent _umhReadyEvent = new ManualResetEvent(false);

        private int _sessionId = -1;
        public int SessionId
        {
            get { return _sessionId; }
            set
            {
                if (_sessionId == value)
                {
                    return;
                }

                // Setting -1 clears the id but keeps the previous helper object, so queries fail
                // in CheckSessionId.
                if (value == -1)
                {
                    _sessionId = value;
                    return;
                }

                // Reset before construction so a ready callback raised during construction waits
                // until _sessionId holds the new id; Set in finally releases waiters even if the
                // constructor throws, in which case the old id stays.
                _umhReadyEvent.Reset();
                try
                {
                    _userModeHelper = new UserModeHelper(value, OnSessionReadyCallback);
                    _sessionId = value;
                }
                finally
                {
                    _umhReadyEvent.Set();
                }
            }
        }

        public event Dalrotia.Optimizer.Core.Services.Interface.OnSessionReadyHandler OnSessionReady;
        private void OnSessionReadyCallback(int sessionId)
        {
            // Reports _sessionId rather than the sessionId argument; the handler is copied to a
            // local before the null check and call.
            _umhReadyEvent.WaitOne();

            Log.Spam(LogModule.Main, "UserModeHelperBackend OnSessionReadyCallback: " + _sessionId);
            Dalrotia.Optimizer.Core.Services.Interface.OnSessionReadyHandler handler = OnSessionReady;
            if (null != handler)
            {
                handler(_sessionId);
            }
        }

        /// <summary>
        /// Only negative ids fail, and -1 is the unset value.
        /// </summary>
        private void CheckSessionId()
        {
            if (_sessionId < 0)
            {
                throw new Exception(string.Format("user session has not been defined {0}", _sessionId));
            }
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
