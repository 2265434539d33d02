/*
 * Declares a client that sends a string to a named pipe, returns a string, and reports pipe
 * availability.
 */
using System.IO.Pipes;

namespace Dalrotia.GameBooster.Core.CommonUtils.Launcher
{
    public interface ISimpleNamedPipeClient
    {
        string SendMessage(string pipeNamem, string  message);
        string GetPipeName(string pipe);
        bool IsPipeAvailable();
    }
}
