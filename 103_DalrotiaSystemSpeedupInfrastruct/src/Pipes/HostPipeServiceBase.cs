/*
 * Runs a named-pipe server that serves one client at a time on a background task. Each client
 * first gets a greeting carrying the current access token, then sends line-based requests that are
 * routed by reflection to methods of ParentType and invoked on ParentObject. Start launches the
 * loop through StartCommunication and then sets a fresh AccessToken. Stop cancels the shared
 * CancellationTokenSource, waits up to _timeout for the loop and clears the token. Subclasses
 * decide which clients may connect, and m_persistent decides whether the loop accepts another
 * client after a session ends.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes
{
    public interface INamedPipeService
    {
        string PipeName { get; set; }
    }

    public interface IHostPipeService : INamedPipeService
    {
        void Start();
        void Stop();
    }

    public abstract class HostPipeServiceBase : ServiceCommunicationBase, IHostPipeService
    {
        /// <summary>
        /// Upper bound in milliseconds for how long Stop waits on the loop task before dropping its
        /// reference.
        /// </summary>
        protected const int _timeout = 15000; //15 sec
        /// <summary>
        /// Used by both the StreamReader and SendResponse, so requests and replies share one
        /// encoding.
        /// </summary>
        protected Encoding m_encoding = new UTF8Encoding();
        /// <summary>
        /// Task running the accept loop; it is set by StartCommunication and waited on and then
        /// cleared by Stop.
        /// </summary>
        protected Task m_connectionTask = null;

        /// <summary>
        /// Created in StartCommunication and set to null by Stop; the loops test for null as well
        /// as cancellation, so either state ends them.
        /// </summary>
        protected CancellationTokenSource m_cancellationToken { get; set; }
        /// <summary>
        /// When false, the loop ends after the first session, whether or not a client connected or
        /// was accepted; it is only read here.
        /// </summary>
        protected bool m_persistent { get; set; }
        public string RegistrationName { get; private set; }
        public string PipeName { get; set; }
        /// <summary>
        /// A new GUID string on each Start and null after Stop; while it is null or blank,
        /// MessageTokenValid rejects every request.
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary>
        /// Its interfaces are searched first and then its own methods; together they make up what a
        /// client may call by name.
        /// </summary>
        public Type ParentType { get; set; }
        /// <summary>
        /// Target instance passed to MethodInfo.Invoke for each dispatched request.
        /// </summary>
        public object ParentObject { get; set; }

        /// <summary>
        /// Raised when a read yields nothing and the stream is no longer connected, but not when
        /// Stop caused the disconnect.
        /// </summary>
        public event EventHandler ConnectionLost;

        /// <summary>
        /// Explicit implementation, so it is reachable only through IHostPipeService; the loop is
        /// already running when the token is assigned.
        /// </summary>
        void IHostPipeService.Start()
        {
            StartCommunication();
            AccessToken = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Cancelling also fires the registration that disposes the active server stream, which
        /// unblocks a pending read. References are dropped after at most _timeout ms even if the
        /// task has not finished. When nothing was started, only AccessToken is cleared.
        /// </summary>
        void IHostPipeService.Stop()
        {
            if (m_cancellationToken != null)
            {
                m_cancellationToken.Cancel();
                if (m_connectionTask != null)
                {
                    m_connectionTask.Wait(_timeout);
                }
                m_cancellationToken = null;
                m_connectionTask = null;
            }
            AccessToken = null;
        }

        /// <summary>
        /// Builds a new ACL for each server instance. It grants read/write plus synchronize to
        /// built-in Users, authenticated users, LocalSystem and LocalService, and full control to
        /// the identity running this process.
        /// </summary>
        private PipeSecurity GetPipeSecurity()
        {
            PipeSecurity pipeSecurity = new PipeSecurity();

            // Allow users read and write access to the pipe. 
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, AccessControlType.Allow));

            // Allow the current User the ability to create/write/delete and change permissions on the pipe. 
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, AccessControlType.Allow));

            return pipeSecurity;
        }

        /// <summary>
        /// Returns as soon as the task is scheduled; all accepting and reading happens inside the
        /// task body.
        /// </summary>
        protected virtual void StartCommunication()
        {
            m_cancellationToken = new CancellationTokenSource();
            // The token is captured locally because Stop nulls the field; Register and the
            // ConnectionLost check after a disconnect still need it.
            var cancellationToken = m_cancellationToken.Token;

            m_connectionTask = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory.Start(
                MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    Log.Info(LogModule.Communication, "HostPipeService Communication started " + PipeName, false);
                    while (m_cancellationToken != null && !m_cancellationToken.IsCancellationRequested)
                    {
                        // A new server instance is created per session and disposed by the using
                        // block at the end of each iteration. The Asynchronous option is needed
                        // for BeginWaitForConnection, and the buffers are 1024 bytes each way.
                        using (NamedPipeServerStream serverStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous, 1024, 1024, GetPipeSecurity()))
                        {
                            Log.Verbose(LogModule.Communication, "HostPipeService waiting... " + PipeName);

                            // False when the wait failed or Stop was requested while waiting.
                            bool connected = WaitForConnectionErrorHandled(serverStream);
                            Log.Info(LogModule.Communication, "HostPipeService connected " + PipeName, false);

                            // The client check runs only after a connection actually succeeded.
                            if (connected && ClientIsAllowedToConnect(serverStream))
                            {
                                StreamReader reader = new StreamReader(serverStream, m_encoding);
                                // On cancellation the stream is disposed, so a blocked ReadLine
                                // throws; ReadLineOrNull turns that into null so the read loop can
                                // end.
                                var cancelRegistration = cancellationToken.Register(() => serverStream.Dispose());

                                // The greeting uses packet id "0" and carries AccessToken, which
                                // the client must echo in every request.
                                SendResponse(
                                    "0",
                                    new DefaultResponse
                                    {
                                        Token = AccessToken,
                                        Response = EResponse.Success
                                    }.CreateXml(),
                                    serverStream);

                                //read until client disconnect
                                while (serverStream.IsConnected && m_cancellationToken != null && !m_cancellationToken.IsCancellationRequested)
                                {
                                    string id;
                                    // A null line means end of stream, a broken pipe or a disposed
                                    // stream; ParseMessage separates the packet id from the
                                    // payload.
                                    string message = MessageCoordinator.ParseMessage(ReadLineOrNull(reader), out id);

                                    // An empty payload on a still-connected stream is skipped and
                                    // the next line is read.
                                    if (!string.IsNullOrEmpty(message))
                                    {
                                        Log.Spam(LogModule.Communication, "HostPipeService received: " + PipeName + " " + message);

                                        // MessageReceived answers every request itself, so false
                                        // here means the reply could not be sent, and the session
                                        // ends.
                                        if (!MessageReceived(id, message, serverStream))
                                        {
                                            Log.Error(LogModule.Communication, "HostPipeService message failed -> break: " + PipeName + " " + message);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        Log.Spam(LogModule.Communication, "HostPipeService message null or empty: " + PipeName + " " + message);

                                        if (!serverStream.IsConnected)
                                        {
                                            // A stream closed by Stop is no lost connection.
                                            if (ConnectionLost != null && !cancellationToken.IsCancellationRequested) { ConnectionLost(this, EventArgs.Empty); }
                                            Log.Warning(LogModule.Communication, "HostPipeService not connected -> break: " + PipeName + " " + message);
                                            break;
                                        }
                                    }
                                }

                                Log.Info(LogModule.Communication, "HostPipeService close reader: " + PipeName, false);
                                reader.Close();
                                cancelRegistration.Dispose();
                            }
                            else if (connected)
                            {
                                Log.Error(LogModule.Communication, "HostPipeService not Dalrotia process " + PipeName);
                            }

                            // Disconnects before disposal when the session ended while still
                            // connected, for example after a failed send or a rejected client.
                            if (serverStream != null && serverStream.IsConnected)
                            {
                                Log.Info(LogModule.Communication, "HostPipeService disconnecting stream", false);
                                serverStream.Disconnect();
                            }

                            if (!m_persistent)
                            {
                                break;
                            }
                        }
                    }
                    Log.Info(LogModule.Communication, "HostPipeService closed: " + PipeName, false);
                },
                m_cancellationToken.Token,
                null);

            Log.Verbose(LogModule.Communication, "HostPipeService startCommunication done " + PipeName);
        }

        /// <summary>
        /// IOException from a broken pipe and ObjectDisposedException from a stream disposed on
        /// cancellation both map to null. The read loop therefore treats them the same as end of
        /// stream.
        /// </summary>
        private static string ReadLineOrNull(StreamReader reader)
        {
            try
            {
                return reader.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Subclass hook that decides, after connection, whether this client may talk on the pipe;
        /// a rejected client gets no greeting and is disconnected.
        /// </summary>
        protected abstract bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream);

        /// <summary>
        /// Writes nothing and returns false when the stream is disconnected or not writable, or
        /// when communication was stopped or cancelled. Any exception during draining, writing or
        /// flushing is logged and also yields false.
        /// </summary>
        protected bool SendResponse(string id, string xml, NamedPipeServerStream stream)
        {
            Log.Spam(LogModule.Communication, "HostPipeService SendResponse (packet:" + id + ") " + PipeName);

            if (stream.IsConnected && m_cancellationToken != null && !m_cancellationToken.IsCancellationRequested && stream.CanWrite)
            {
                // Records the step reached (1 drain, 2 write, 3 flush), so the error log shows
                // where a send failed.
                int pipeCmd = 0;
                try
                {
                    Log.Spam(LogModule.Communication, "HostPipeService SendResponse wait for pipe..." + PipeName);
                    pipeCmd = 1;
                    // Blocks until the client has read everything already written before this
                    // reply goes out.
                    stream.WaitForPipeDrain();

                    // The reply is framed together with the request id so the client can match it
                    // to its request.
                    xml = MessageCoordinator.AssembleResponse(xml, id);

                    byte[] buffer = m_encoding.GetBytes(xml);
                    pipeCmd = 2;
                    stream.Write(buffer, 0, buffer.Length);
                    Log.Spam(LogModule.Communication, "HostPipeService SendResponse: " + PipeName + " " + xml);
                    pipeCmd = 3;
                    stream.Flush();

                    return true;
                }
                catch (Exception exc)
                {
                    Log.Error(LogModule.Communication, "HostPipeService SendResponse (pipeCmd: " + pipeCmd + ") " + id + " error " + PipeName + " : " + exc.Message + "(" + xml + ")");
                    return false;
                }
            }
            else
            {
                Log.Error(LogModule.Communication, "HostPipeService SendResponse inactive " + PipeName);
                return false;
            }
        }

        /// <summary>
        /// Every path ends in a reply: Fail for a bad envelope, token, generic type or invoke;
        /// NotImplementedResponse for an unknown or non-public method; otherwise the method's
        /// result. The return value therefore reports only whether sending worked. The method is
        /// looked up before the token is checked.
        /// </summary>
        protected virtual bool MessageReceived(string id, string message, NamedPipeServerStream stream)
        {
            MessageEnvelope msg = message.Wrap();
            if (msg.Message == null)
            {
                return SendResponse(id, new DefaultResponse { Response = EResponse.Fail }.CreateXml(), stream);
            }

            //first try the parent's interfaces
            var parentMethod = ParentType.GetInterfaces().Select(
                    i => i.GetMethod(msg.Message.Method)).FirstOrDefault(m => m != default(MethodInfo));

            //if not found, try the parent type itself
            if (parentMethod == default(MethodInfo))
            {
                parentMethod = ParentType.GetMethod(msg.Message.Method);
            }

            if (parentMethod == default(MethodInfo) || parentMethod.IsPublic == false)
            {
                // IsNull is true when no method was found; IsPublic tells whether a found method
                // is public.
                return SendResponse(id, new NotImplementedResponse { MethodName = msg.Message.Method, IsNull = parentMethod == default(MethodInfo), IsPublic = (parentMethod != default(MethodInfo) && parentMethod.IsPublic) }.CreateXml(), stream);
            }

            if (!MessageTokenValid(msg.Message.Token))
            {
                Log.Error(LogModule.Communication, string.Format("Unknown token for pipe {0}: {1} ({2})", PipeName, msg.Message.Token, AccessToken));
                return SendResponse(id, new DefaultResponse { Response = EResponse.Fail }.CreateXml(), stream);
            }

            // Only one type argument is supplied. The name is tried with Type.GetType first, then
            // as a full name in every loaded assembly, and the first match is used.
            if (parentMethod.IsGenericMethod)
            {
                Type t = Type.GetType(msg.Message.GenericType);
                if (t == default(Type))
                {
                    t = AppDomain.CurrentDomain.GetAssemblies()
                            .Select(a => a.GetType(msg.Message.GenericType, false))
                            .FirstOrDefault(t2 => t2 != default(Type));
                }
                if (t == default(Type))
                {
                    Log.Error(LogModule.Communication, "HostPipeService unknown generic type " + msg.Message.GenericType + " " + PipeName);
                    return SendResponse(id, new DefaultResponse { Response = EResponse.Fail }.CreateXml(), stream);
                }
                parentMethod = parentMethod.MakeGenericMethod(t);
            }

            // Target methods take either no parameter or exactly one, which receives the whole
            // request Message.
            ParameterInfo[] parentMethodParams = parentMethod.GetParameters();
            Message returnObject = null;
            try
            {
                if (parentMethodParams.Length == 0)
                {
                    returnObject = (Message)parentMethod.Invoke(ParentObject, null);
                }
                else
                {
                        returnObject = (Message)parentMethod.Invoke(ParentObject, new object[] { msg.Message });
                }
            }
            catch (Exception ex)
            {
                // Failures inside the call, such as a target exception or a result that is not a
                // Message, are logged here and end up as a Fail reply below.
                Log.Error(LogModule.Communication, "HostPipeService MessageReceived invoke error " + PipeName + " : " + ex.Message);
            }
            if (returnObject == null)
            {
                return SendResponse(id, new DefaultResponse { Response = EResponse.Fail }.CreateXml(), stream);
            }

            string xml = returnObject.CreateXml();

            var result = SendResponse(id, xml, stream);

            // Length counts characters, so replies of 10,000 characters or more trigger a forced
            // full garbage collection after sending.
            if (xml.Length >= 10000) //10kb
            {
                Log.Verbose(LogModule.Communication, "HostPipeService MessageReceived releasing memory");
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }

            return result;
        }

        /// <summary>
        /// Starts an asynchronous wait and polls its event every 250 ms, so Stop is noticed within
        /// about a quarter second. Errors raised in the callback are rethrown on this thread, and
        /// every failure or cancellation is logged and returns false.
        /// </summary>
        private bool WaitForConnectionErrorHandled(NamedPipeServerStream stream)
        {
            try
            {
                var evt = new AutoResetEvent(false);
                Exception resultException = null;

                stream.BeginWaitForConnection(ar =>
                {
                    try
                    {
                        stream.EndWaitForConnection(ar);
                    }
                    catch (Exception exception)
                    {
                        resultException = exception;
                    }
                    evt.Set();
                }, null);

                while (!evt.WaitOne(250))
                {
                    if (m_cancellationToken != null && m_cancellationToken.IsCancellationRequested)
                    {
                        throw new InvalidOperationException("Communication has been stopped while waiting for connections");
                    }
                }

                if (resultException != null)
                {
                    throw resultException;
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Verbose(LogModule.Communication, "HostPipeService WaitForConnection error: " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Both tokens must be non-blank and match exactly with an ordinal comparison; subclasses
        /// may override the rule.
        /// </summary>
        protected virtual bool MessageTokenValid(string token)
        {
            return !string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(AccessToken) && token.Equals(AccessToken);
        }
    }
}
