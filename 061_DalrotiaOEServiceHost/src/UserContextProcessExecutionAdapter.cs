/*
 * Starts a process in the logged-on user's context by asking the systray component over the
 * message broker, then blocks until it answers. The reply handler runs on a thread-pool thread. It
 * stores either the started process or an exception in captured locals and signals a manual-reset
 * event. The calling thread waits on that event for at most one minute.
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
        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public UserContextProcessExecutionAdapter(IMessageBroker messageBroker, ISessionManager sessionManager)
        {
            // Registers the systray message descriptors with the serializer used to build the
            // request and to type the replies checked below.
            MessageSerializer.RegisterMessages(SystrayMessages.MessageDescriptors);
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
        }

        public IProcess StartProcess(string path, string arguments)
        {
            IProcess startedProcess = null;
            Exception innerException = null;

            var waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);

            var callbackMessageHandler =
                new CallbackMessageHandler((response, session, mesageAcl) =>
                {
                    // The reply is handled on the thread pool, and every path below sets the wait
                    // handle so the waiting caller is released.
                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        var executionFailed =
                            response as Message<ExecuteInUserContextFailedCommand>;
                        if (executionFailed != null)
                        {
                            innerException = new Exception(executionFailed.Parameters.Error);
                            waitHandle.Set();
                            return;
                        }

                        var executionSucceeded =
                            response as Message<ExecuteInUserContextSuccessCommand>;

                        // A reply that is neither a failure nor a success with the expected
                        // command releases the caller with no exception and no process, so
                        // StartProcess returns null.
                        if (executionSucceeded == null ||
                            response.Command != "SYSTRAY.EXECUTE_IN_USER_CONTEXT.SUCCESS")
                        {
                            waitHandle.Set();
                            return;
                        }

                        var processId = executionSucceeded.Parameters.ProcessId;

                        try
                        {
                            // Looking up the id throws if no such process is running, for example
                            // one that has already exited, and that error becomes the inner
                            // exception.
                            startedProcess = new ProcessWrapper(Process.GetProcessById(processId));
                        }
                        catch (Exception e)
                        {
                            logger.Value.Error("ServiceHost was unable to find process with id: {0}", processId);
                            innerException = e;
                        }
                        finally
                        {
                            waitHandle.Set();
                        }
                    });
                });

            var requestData = Message.CreateRequest("SYSTRAY.EXECUTE_IN_USER_CONTEXT",
                new ExecuteInUserContextCommand(path, arguments));

            var session = sessionManager.GetActiveSession();

            messageBroker.DispatchMessageAsync(requestData.Id, callbackMessageHandler, requestData.Command,
                MessageSerializer.SerializeMessage(requestData),
                session, session.UserSid, MessageAcl.User);

            // A reply arriving after the timeout still runs, but nothing reads its result.
            if (!waitHandle.WaitOne(TimeSpan.FromMinutes(1)))
                throw new TimeoutException(
                    "Start process in user context failed. Possible reason: Systray is not started or could not be reached.");

            if (innerException != null)
                throw new Exception("Start process in user context failed.", innerException);

            return startedProcess;
        }
    }
}
