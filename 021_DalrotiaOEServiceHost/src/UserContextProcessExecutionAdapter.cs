/*
 * Starts a program in the logged-on user's session by asking another party over the communicator
 * to run it, then waiting for its reply. StartProcess registers a one-off handler for the success
 * reply, dispatches the request addressed to the user's SID, and blocks for up to ten seconds. It
 * returns a wrapper around the reported process, or null on timeout or when the process cannot be
 * found.
 */
using System;
using System.Diagnostics;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class UserContextProcessExecutionAdapter
    {
        private readonly ICommunicator communicator;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public UserContextProcessExecutionAdapter(ICommunicator communicator)
        {
            MessageSerializer.RegisterMessages(Dalrotia.OE.WinCore.Interface.SystrayMessages.MessageDescriptors);

            this.communicator = communicator;
        }

        public IProcess StartProcess(string path, string arguments)
        {
            IProcess startedProcess = null;
            var waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);

            // Only a reply of the success command type sets the handle, so other replies leave the
            // wait to time out.
            Action<Message, MessageAcl> commandHandler = (responseMessage, acl) =>
            {
                var success = responseMessage as Message<ExecuteInUserContextSuccessCommand>;
                if (success != null)
                {
                    try
                    {
                        startedProcess = new ProcessWrapper(Process.GetProcessById(success.Parameters.ProcessId));
                    }
                    catch (Exception)
                    {
                        logger.Value.Warn("Could not find process with id: {0}", success.Parameters.ProcessId);
                    }
                    
                    waitHandle.Set();
                }
            };

            string commandString = "SYSTRAY.EXECUTE_IN_USER_CONTEXT.SUCCESS";
            // Registered before dispatch so that a fast reply is not missed.
            communicator.RegisterMessageHandler(commandHandler, commandString);

            var executeInUserContextMessage = Message.CreateMessage<ExecuteInUserContextCommand>("SYSTRAY.EXECUTE_IN_USER_CONTEXT", new ExecuteInUserContextCommand(path, arguments));
            communicator.DispatchMessage("SYSTRAY.EXECUTE_IN_USER_CONTEXT", MessageSerializer.SerializeMessage(executeInUserContextMessage), SessionUtils.GetLoggedOnUserSid());

            bool replied = waitHandle.WaitOne(TimeSpan.FromSeconds(10));
            // Removed whether or not a reply came, so handlers do not pile up across calls.
            communicator.UnregisterMessageHandler(commandHandler, commandString);

            if (!replied)
            {
                return null;
            }

            return startedProcess;
        }
    }
}
