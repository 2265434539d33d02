/*
 * Runs the server side of one named pipe on a background task. StartCommunication, reached through
 * IHostPipeService.Start, repeatedly creates a NamedPipeServerStream, waits for a client, lets the
 * subclass accept or reject it through ClientIsAllowedToConnect, and sends an acknowledgement that
 * carries AccessToken. It then reads one line per request and resolves the requested method by
 * name on ParentType. It checks the message token, invokes the method on ParentObject and writes
 * the returned Message back under the request's packet id. The loop and Stop share
 * m_cancellationToken and m_connectionTask: Stop cancels the source, waits for the task and clears
 * both fields. m_persistent decides whether the loop accepts a new client after a session ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;
using System.IO.Pipes;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Communication.Interface;

namespace Dalrotia.Optimizer.Infrastructure.Communication.Pipes
{
    /// <summary>
    /// Implements host part of a named pipe communication.
    /// </summary>
    public abstract class HostPipeServiceBase : ServiceCommunicationBase, IHostPipeService
    {
        #region Constructor, Members and Stuff
        /// <summary>
        /// Milliseconds that Stop waits for the connection task to finish; 15000 is 15 seconds.
        /// </summary>
        protected const int _timeout = 15000;

        /// <summary>
        /// Used both by the request reader and by SendResponse, so requests and responses use the
        /// same UTF-8 encoding.
        /// </summary>
        protected Encoding m_encoding = new UTF8Encoding();
        /// <summary>
        /// Delegate behind ConnectionLost; the accessors below change it without locks, and the
        /// read loop copies it to a local before calling it.
        /// </summary>
        private EventHandler ConnectionLostHandler;

        public string RegistrationName { get; private set; }
        /// <summary>
        /// Must be set before Start, because every server stream the loop creates is opened under
        /// this name.
        /// </summary>
        public string PipeName { get; set; }
        public string AccessToken { get; set; }
        /// <summary>
        /// MessageReceived looks up requested methods on this type, searching its interfaces first.
        /// </summary>
        public Type ParentType { get; set; }
        /// <summary>
        /// Instance that resolved methods are invoked on; if it does not fit the method, Invoke
        /// throws, and the client gets an Unknown response.
        /// </summary>
        public object ParentObject { get; set; }

        /// <summary>
        /// Holds the running read loop so that Stop can wait for it to end.
        /// </summary>
        protected Task m_connectionTask;
        /// <summary>
        /// Null means no loop is running; the loop tests for null as well as for cancellation, so
        /// clearing the field also ends it.
        /// </summary>
        protected CancellationTokenSource m_cancellationToken { get; set; }
        /// <summary>
        /// When false, the loop ends after the first session, including one where the connection
        /// wait failed.
        /// </summary>
        protected bool m_persistent { get; set; }
        #endregion
        /// <summary>
        /// Custom accessors let subscribers be added and removed from any thread while the read
        /// loop may be raising the event.
        /// </summary>
        public event EventHandler ConnectionLost
        {
            add
            {
                EventHandler oldHandler;
                EventHandler currentHandler = ConnectionLostHandler;
                // Compare-and-swap retry: if another thread replaced the delegate between the read
                // and the exchange, CompareExchange returns the newer value and the combine is
                // repeated on it, so no concurrent subscription is lost.
                do
                {
                    oldHandler = currentHandler;
                    EventHandler newHandler = oldHandler + value;
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref ConnectionLostHandler, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                EventHandler oldHandler;
                EventHandler currentHandler = ConnectionLostHandler;

                do
                {
                    oldHandler = currentHandler;
                    // Delegate subtraction leaves the list unchanged if the handler was never
                    // added.
                    EventHandler newHandler = oldHandler - value;
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref ConnectionLostHandler, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        /// <summary>
        /// Checks whether the connected client may use the pipe.
        /// </summary>
        /// <param name="serverStream">connected server stream</param>
        /// <returns>True if the client is allowed to connect</returns>
        protected abstract bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream);

        /// <summary>
        /// Set unique registration name of host within group
        /// </summary>
        /// <param name="name"></param>
        public virtual void SetRegistrationName(string name)
        {
            this.RegistrationName = name;
        }

        #region IHostPipeService Members

        /// <summary>
        /// Start service
        /// </summary>
        void IHostPipeService.Start()
        {
            StartCommunication();
            // A new GUID token is made on each Start, so a token handed out before an earlier Stop
            // no longer passes MessageTokenValid.
            AccessToken = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Stop service
        /// </summary>
        void IHostPipeService.Stop()
        {
            // A service that was never started, or is already stopped, only has its token cleared
            // here.
            if (m_cancellationToken != null)
            {
                // Cancelling disposes the connected stream through the registration made in the
                // loop, which ends a blocked ReadLine, and it makes WaitForConnectionErrorHandled
                // give up within one 250 ms poll.
                m_cancellationToken.Cancel();
                if (m_connectionTask != null)
                {
                    // The wait is bounded; if the loop is still running after 15 seconds, Stop
                    // goes on and clears the fields anyway.
                    m_connectionTask.Wait(_timeout);
                }
                m_cancellationToken = null;
                m_connectionTask = null;
            }
            // With the token cleared, MessageTokenValid rejects every token until the next Start.
            AccessToken = null;
        }

        #endregion

        /// <summary>
        /// Builds a fresh ACL for each server stream. Built-in users, authenticated users,
        /// LocalSystem and LocalService may read and write data and attributes, and the current
        /// Windows identity gets full control.
        /// </summary>
        PipeSecurity GetPipeSecurity()
        {
            PipeSecurity pipeSecurity = new PipeSecurity();

            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));

            return pipeSecurity;
        }

        /// <summary>
        /// Create continuation task
        /// </summary>
        protected virtual void StartCommunication()
        {
            // A new source is created for each start, and the token is copied to a local at 156.
            // The closure keeps using that local after Stop has set the field to null, which is
            // why the cancel registration and the ConnectionLost check rely on it.
            m_cancellationToken = new CancellationTokenSource();
            var cancellationToken = m_cancellationToken.Token;

            m_connectionTask = Dalrotia.Optimizer.Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
            {
                #region Receiving Responses
                Log.Info(LogModule.dpInfra, "HostPipeService Communication started " + PipeName, false);

                // Each pass of this outer loop handles one client session on a newly created
                // server stream.
                while (m_cancellationToken != null && !m_cancellationToken.IsCancellationRequested)
                {

                    // -1 allows the maximum number of server instances under this name.
                    // Asynchronous mode is needed for BeginWaitForConnection, and the stream is
                    // disposed at the end of every session.
                    using (NamedPipeServerStream _requestResponseStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous, 1024, 1024, GetPipeSecurity()))
                    {                        
                        Log.Verbose(LogModule.dpInfra, "HostPipeService waiting... " + PipeName);
                        // Wait for a client to connect
                        var connected = WaitForConnectionErrorHandled(_requestResponseStream);

                        // This line is logged even when the wait failed and connected is false.
                        Log.Info(LogModule.dpInfra, "HostPipeService connected " + PipeName, false);

                        if (connected && ClientIsAllowedToConnect(_requestResponseStream))
                        {
                            // The reader is not in a using block; it is closed explicitly after
                            // the session, which also closes the pipe stream.
                            var reader = new StreamReader(_requestResponseStream, m_encoding);
                            // Disposing the stream on cancellation makes a pending read fail, and
                            // ReadLineOrNull turns that failure into null.
                            var cancelRegistration = cancellationToken.Register(() => _requestResponseStream.Dispose());
                            // send acknowledge for connected stream
                            SendResponse("0", new DefaultResponse() { Token = AccessToken, Response = EResponse.Success }.CreateXml(), _requestResponseStream);

                            string packetId;
                            string message;
                            while (_requestResponseStream.IsConnected && m_cancellationToken != null && !m_cancellationToken.IsCancellationRequested)
                            {
                                // ReadLineOrNull passes null to ParseMessage when the pipe ends or
                                // the read fails.
                                message = MessageCoordinator.ParseMessage(ReadLineOrNull(reader), out packetId);

                                if (!string.IsNullOrEmpty(message))
                                {
                                    Log.Spam(LogModule.dpInfra, "HostPipeService received: " + PipeName + " " + message);
                                    // MessageReceived returns whether its reply was written, so a
                                    // failed write ends the session.
                                    if (MessageReceived(packetId, message, _requestResponseStream))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        Log.Error(LogModule.dpInfra, "HostPipeService message failed -> break: " + PipeName + " " + message);
                                        break;
                                    }
                                }
                                else
                                {
                                    Log.Spam(LogModule.dpInfra, "HostPipeService message null or empty: " + PipeName + " " + message);
                                }

                                // An empty or null message while the client is still connected
                                // just leads to the next read. Only a dropped connection ends the
                                // session here.
                                if (!_requestResponseStream.IsConnected)
                                {
                                    // A stream closed by Stop is no lost connection.
                                    EventHandler handler = ConnectionLostHandler;
                                    // The handler was copied to a local so that an unsubscribe
                                    // made after the null check cannot leave a null delegate to
                                    // call.
                                    if (handler != null && !cancellationToken.IsCancellationRequested)
                                    {
                                        handler(this, System.EventArgs.Empty);
                                    }
                                    Log.Warning(LogModule.dpInfra, "HostPipeService not connected -> break: " + PipeName + " " + message);
                                    break;
                                }
                            }
                            Log.Info(LogModule.dpInfra, "HostPipeService close reader: " + PipeName, false);
                            reader.Close();
                            // Removes the cancel callback so it no longer refers to this session's
                            // stream.
                            cancelRegistration.Dispose();
                        }
                        else if (connected)
                        {
                            // A rejected client gets no acknowledgement; it is only disconnected
                            // below.
                            Log.Error(LogModule.dpInfra, "HostPipeService not Dalrotia process " + PipeName);
                        }

                        // Disconnect is called only while a client is still attached, which is
                        // typically the rejected case, because a closed reader has already closed
                        // the stream.
                        if (_requestResponseStream != null && _requestResponseStream.IsConnected)
                        {
                            Log.Info(LogModule.dpInfra, "HostPipeService disconnecting stream", false);
                            _requestResponseStream.Disconnect();
                        }
                        
                        if (!m_persistent)
                        {
                            break;
                        }
                    }
                }
                Log.Info(LogModule.dpInfra, "HostPipeService closed: " + PipeName, false);

                #endregion
            }, m_cancellationToken.Token);

            // Logged right after the task is scheduled, possibly before the loop has started.
            Log.Verbose(LogModule.dpInfra, "HostPipeService startCommunication done " + PipeName);
        }

        /// <summary>
        /// An IOException from a broken pipe and an ObjectDisposedException from a stream disposed
        /// on cancellation both return null. The read loop therefore handles them the same way as
        /// end of stream.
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
        /// Send a response to a received request.
        /// </summary>
        /// <param name="id">unique id of message, shared by request and responses</param>
        /// <param name="xml">serialized Message object to send encapsulated</param>
        /// <param name="stream">request stream</param>
        /// <returns>Whether the response was successfully sent.</returns>
        protected bool SendResponse(string id, string xml, NamedPipeServerStream stream)
        {
            Log.Spam(LogModule.dpInfra, "HostPipeService SendResponse (packet:" + id + ") " + PipeName);
            // Nothing is written once the client has gone, the service is stopped or cancelled, or
            // the stream cannot write; the caller then gets false.
            if (stream.IsConnected && m_cancellationToken != null && !m_cancellationToken.IsCancellationRequested && stream.CanWrite)
            {
                // Records the step that was running when an exception occurred, for the error log:
                // 1 is draining, 2 is writing, 3 is flushing.
                int pipeCmd = 0;
                try
                {
                    Log.Spam(LogModule.dpInfra, "HostPipeService SendResponse wait for pipe..." + PipeName);
                    pipeCmd = 1;
                    // Blocks until the client has read everything written earlier, so responses do
                    // not pile up in the pipe buffer.
                    stream.WaitForPipeDrain();
                    // The packet id is added only after draining. The whole framed text is then
                    // written in a single Write call.
                    xml = xml.AssembleResponse(id);
                    byte[] temp = m_encoding.GetBytes(xml);
                    pipeCmd = 2;
                    stream.Write(temp, 0, temp.Length);
                    Log.Spam(LogModule.dpInfra, "HostPipeService SendResponse: " + PipeName + " " + xml);
                    pipeCmd = 3;
                    stream.Flush();
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.dpInfra, "HostPipeService SendResponse (pipeCmd: " + pipeCmd + ") " + id + " error " + PipeName + " : " + ex.Message + "(" + xml + ")");
                    return false;
                }
            }
            else
            {
                Log.Error(LogModule.dpInfra, "HostPipeService SendResponse inactive " + PipeName);
                return false;
            }
        }

        /// <summary>
        /// A message has been received via the pipe. Will attempt to process this.
        /// </summary>
        /// <param name="id">unique id of message, shared by request and responses</param>
        /// <param name="message">serialized Message to process (format depends on message serializer)</param>
        /// <param name="stream">request stream</param>
        protected virtual bool MessageReceived(string id, string message, NamedPipeServerStream stream)
        {
            // A message that could not be rebuilt gets an Unknown response. The session continues
            // if that response is sent.
            var msg = message.Wrap();
            if (msg.Message == null)
            {
                return SendResponse(id, new DefaultResponse()
                {
                    Response = EResponse.Unknown
                }.CreateXml(), stream);
            }
            // Interfaces are searched in the order GetInterfaces returns them, and the first one
            // with a method of that name wins. The class itself is searched only if no interface
            // has one.
            var method = ParentType.GetInterfaces().Select(i => i.GetMethod(msg.Message.Method)).Where(m => m != null).FirstOrDefault();
            if (method == null)
            {
                method = ParentType.GetMethod(msg.Message.Method);
            }

            // For an unknown name the reply has IsNull true and IsPublic false; for a non-public
            // method it has IsNull false and IsPublic false.
            if ((method == null) || ((method != null) && (!method.IsPublic)))
            {
                return SendResponse(id, new Infrastructure.Communication.Interface.NotImplementedResponse()
                {
                    MethodName = msg.Message.Method,
                    IsNull = (method == null),
                    IsPublic = ((method != null) && (method.IsPublic))
                }.CreateXml(), stream);
            }


            // The token is checked only after the method was resolved, so an unknown method name
            // is answered with NotImplementedResponse whatever the token.
            if (!MessageTokenValid(msg.Message.Token))
            {
                Log.Error(LogModule.dpInfra, String.Format("Unknown token for pipe {0}", PipeName));
                return SendResponse(id, new DefaultResponse()
                {
                    Response = EResponse.Unknown
                }.CreateXml(), stream);
            }

            // A generic method is closed over the single type named in GenericType before it is
            // invoked.
            if (method.IsGenericMethod)
            {
                // types that Type.GetType cannot resolve are searched in all loaded assemblies
                Type gt = Type.GetType(msg.Message.GenericType);
                if (gt == null)
                {
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    // The first loaded assembly that knows the name supplies the type; passing
                    // false makes GetType return null instead of throwing.
                    gt = assemblies.Select(a => a.GetType(msg.Message.GenericType, false)).FirstOrDefault(t => t != null);
                }
                if (gt == null)
                {
                    Log.Error(LogModule.dpInfra, "HostPipeService unknown generic type " + msg.Message.GenericType + " " + PipeName);
                    return SendResponse(id, new DefaultResponse()
                    {
                        Response = EResponse.Unknown
                    }.CreateXml(), stream);
                }
                method = method.MakeGenericMethod(gt);
            }

            // A parameterless method is called with no arguments. Any other method gets the
            // received Message as its only argument, so exposed methods take either no parameter
            // or one that accepts the message.
            var paramInfos = method.GetParameters();
            Message responseMessage = null;
            try
            {
                if (paramInfos.Length == 0)
                {
                    responseMessage = (Message)method.Invoke(ParentObject, null);
                }
                else
                {
                    responseMessage = (Message)method.Invoke(ParentObject, new Object[] { msg.Message });
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.dpInfra, "HostPipeService MessageReceived invoke error " + PipeName + " : " + ex.Message);
            }
            if (responseMessage == null)
            {
                return SendResponse(id, new DefaultResponse()
                {
                    Response = EResponse.Unknown
                }.CreateXml(), stream);
            }
            var responseStr = responseMessage.CreateXml(); // prevent double conversion to enable GC while wait for pipe
            var ret = SendResponse(id, responseStr, stream);
            // The threshold counts string characters, not bytes: for example, a 12,000-character
            // response triggers a forced full collection after it has been sent.
            if (responseStr.Length >= (10*1000))
            {
                // for messages > 10kb, release memory
                Log.Verbose(LogModule.dpInfra, "HostPipeService MessageReceived releasing memory");
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            // Returns the send result, so a response that failed to send still ends the session
            // after the collection.
            return ret;
        }

        /// <summary>
        /// Wait for connections with error handling.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        bool WaitForConnectionErrorHandled(NamedPipeServerStream stream)
        {
            // Starts an asynchronous wait whose callback ends it, keeps any exception and signals
            // the event. The calling thread polls that event every 250 ms, so cancellation is
            // noticed within about a quarter second.
            try
            {
                var wcEvent = new AutoResetEvent(false);
                Exception savedException = null;
                stream.BeginWaitForConnection(ar =>
                    {
                        try
                        {
                            stream.EndWaitForConnection(ar);

                        }
                        catch (Exception ex)
                        {
                            // Exceptions from EndWaitForConnection, such as when the stream is
                            // disposed while waiting, are carried back to the waiting thread.
                            savedException = ex;
                        }
                        wcEvent.Set();
                    }, null);

                // manual loop to be able to break when Cancel() is called on the CancellationTokenSource
                while (!wcEvent.WaitOne(250))
                {
                    if (m_cancellationToken != null && m_cancellationToken.IsCancellationRequested)
                    {
                        // Cancellation is turned into an exception so that it leaves through the
                        // same catch below and returns false.
                        throw new InvalidOperationException("Communication has been stopped while waiting for connections");
                    }
                }

                if (savedException != null)
                {
                    throw savedException;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Verbose(LogModule.dpInfra, "HostPipeService WaitForConnection error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks whether a message token matches the expected token value.
        /// </summary>
        /// <param name="token">token to check against the registered token</param>
        /// <returns>True if the token is valid, false if invalid</returns>
        protected virtual bool MessageTokenValid(string token)
        {
            // Valid only if both values are non-blank and equal by ordinal, case-sensitive
            // comparison; a null AccessToken after Stop rejects everything.
            return !String.IsNullOrWhiteSpace(token) && !String.IsNullOrWhiteSpace(AccessToken) && token.Equals(AccessToken);
        }
    }
}
