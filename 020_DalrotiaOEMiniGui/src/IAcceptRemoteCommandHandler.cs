/*
 * Runs a remote command, or handles its close event, from string parameters.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.MiniGui
{
    public interface IAcceptRemoteCommandHandler
    {
        void ExecuteCommand(Dictionary<string, string> parameters);
        void CloseEventHandler(Dictionary<string, string> parameters);
    }
}
