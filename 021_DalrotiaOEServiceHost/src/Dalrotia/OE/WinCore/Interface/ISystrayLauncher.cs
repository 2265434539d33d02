/*
 * Starts a program with arguments in the current user session and returns its process.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface ISystrayLauncher
    {
        IProcess LaunchInCurrentUserSession(string path, string commandLineArguments);
    }
}
