/*
 * Contract for starting a program with command-line arguments, returning an IProcess handle.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface ISystrayLauncher
    {
        IProcess LaunchInCurrentUserSession(string path, string commandLineArguments);
    }
}
