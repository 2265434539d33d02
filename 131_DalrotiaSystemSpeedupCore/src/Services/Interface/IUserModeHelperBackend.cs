/*
 * Provides per-session user context: a settable session id, an event that passes a session id when
 * a session becomes ready, and the list of available session ids. It also gives environment, shell
 * folder and user name lookups, variable expansion, and redirection of paths into the user
 * profile.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void OnSessionReadyHandler(int sessionId);

    public interface IUserModeHelperBackend
    {
        int SessionId { get; set; }
        event OnSessionReadyHandler OnSessionReady;

        List<int> GetAvailableSessionIds();
        string GetEnvironmentVar(string variable);
        string GetShlVar(Environment.SpecialFolder folder);
        string ExpandEnvironmentVariables(string path);
        string GetUserName();
        string RedirectPathToUserProfile(string path);
    }
}
