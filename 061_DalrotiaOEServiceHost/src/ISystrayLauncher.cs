/*
 * Launches an executable with arguments in a given user session and returns the process.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface ISystrayLauncher
    {
        IProcess LaunchInUserSession(string path, string commandLineArguments, int sessionId);
    }
}
