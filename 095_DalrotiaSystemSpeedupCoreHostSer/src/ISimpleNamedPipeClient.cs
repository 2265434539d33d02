/*
 * Declares a client contract for sending string messages over named pipes and checking whether a
 * pipe is available.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public interface ISimpleNamedPipeClient
    {
        string SendMessage(string pipeNamem, string message);
        string GetPipeName(string pipe);
        bool IsPipeAvailable(string pipeName);
    }
}
