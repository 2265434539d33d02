using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// PushToAccept message handler.
    /// </summary>
    public interface IAcceptRemoteCommandHandler
    {
        /// <summary>
        /// Execute the remote command from an incoming PushToAccept message.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="finishedAction">The finished action.</param>
        void ExecuteCommand(IDictionary<string, string> parameters, AoeCallFinishedAction finishedAction);

        /// <summary>
        /// Close event by outdated command.
        /// </summary>
        /// <param name="parameters">The AOE call parameters.</param>
        /// <param name="finishedAction">The finished action.</param>
        void CloseEventHandler(IDictionary<string, string> parameters, AoeCallFinishedAction finishedAction);
    }
}
