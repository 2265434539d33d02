/*
 * Declares a string-in, string-out named-pipe client contract, with pipe-name lookup and an
 * availability check.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library.Launcher
{
    public interface ISimpleNamedPipeClient
    {
        string SendMessage(string pipeNamem, string message);

        string GetPipeName(string pipe);

        bool IsPipeAvailable();
    }
}
