/*
 * Per-session user helper: holds a session id, raises OnSessionReady with a session id, and
 * returns environment variables, shell folders, expanded paths, the user name and
 * profile-redirected paths as strings.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public delegate void OnSessionReadyHandler( int sessionId );

    public interface IUserModeHelperBackend
    {
        int SessionId { get; set; }
        event OnSessionReadyHandler OnSessionReady;
        string GetEnvironmentVar(string variable);
        string GetShlVar(System.Environment.SpecialFolder folder);
        string ExpandEnvironmentVariables(string path);
        string GetUserName();
        string RedirectPathToUserProfile(string path);
    }
}
