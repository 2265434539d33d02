using Dalrotia.OE.WinCore.Interface;
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// A delegate which is called after a call to execute a command is finished.
    /// </summary>
    /// <param name="result">The result of the call execution.</param>
    public delegate void AoeCallFinishedAction(ExecuteAoeCommandResult result);

    /// <summary>
    /// Defines the invoker of the Aoe protocol commands.
    /// </summary>
    public interface IAoeProtocolHandler
    {
        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="aoeCommand">The aoe command.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="targetWindow">The target window.</param>
        /// <param name="finishedAction">The finished action.</param>
        void ExecuteCommand(AoeCommand aoeCommand, IDictionary<string, string> parameters, ILauncherWindow targetWindow, AoeCallFinishedAction finishedAction);

        /// <summary>
        /// Initializes the specified main window.
        /// </summary>
        /// <param name="mainWindow">The main window.</param>
        void Initialize(ILauncherMainWindow mainWindow);
    }

    /// <summary>
    /// Defines the result of an executed AOE command.
    /// </summary>
    public enum ExecuteAoeCommandResult
    {
        /// <summary>
        /// The result was successful.
        /// </summary>
        Succeeded,
        /// <summary>
        /// The result failed.
        /// </summary>
        Failed
    }
}
