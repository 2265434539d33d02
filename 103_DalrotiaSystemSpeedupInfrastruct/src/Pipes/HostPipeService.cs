/*
 * Hosts a named-pipe server on a background task: it accepts a client, reads one request per line,
 * and dispatches each request by method name through reflection to the methods of the concrete
 * service's own interfaces. Each result is written back as XML tagged with the request's id. Start
 * creates the shared cancellation source and the connection task, and Stop cancels that source and
 * waits for the task. SendResponse reads m_cancellationToken, so it needs startCommunication to
 * have run first. When a client session ends, the loop either finishes or, if m_persistent is set,
 * opens a fresh pipe instance and waits for the next client.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes
{
    // HostPipeService allows synced or event based commuincation via NamedPipes (decides whether to stay open or not)
    // client opens connection and sends commands, service responds accordingly
    public abstract class HostPipeService : ServiceCommunicationBase, IHostPipeService, INamedPipeService, IDisposable
    {
        #region implementation

        /// <summary>
        /// Upper bound in milliseconds for how long Stop waits on the connection task; after 15000
        /// ms Stop returns even if the task is still running.
        /// </summary>
        protected const int _timeout = 15000; //15 seconds timeout

        // to break in case of closing channel
        protected CancellationTokenSource m_cancellationToken
        {
            get;
            set;
        }


        /// <summary>
        /// Read after each client session ends: false ends the connection task after one session,
        /// true loops back to accept another client until cancellation.
        /// </summary>
        protected bool m_persistent
        {
            get;
            set;
        }

        /// <summary>
        /// Overwritten with a new server instance for every client session, so it always refers to
        /// the current session's pipe.
        /// </summary>
        protected NamedPipeServerStream m_serverStream;

        /// <summary>
        /// Shared by the StreamReader and SendResponse, so requests and responses both use UTF-8.
        /// </summary>
        protected System.Text.Encoding m_encoding = new UTF8Encoding();

        protected Task m_connectionTask;

        #region IHostPipeService implementation

        // name of pipe used for communication
        public string PipeName
        {
            get;
            set;
        }

        /// <summary>
        /// Returns as soon as the connection task is launched; it does not wait for a client to
        /// connect.
        /// </summary>
        void IHostPipeService.Start()
        {
            startCommunication();
        }

        void IHostPipeService.Stop()
        {
            // A null source means the service was never started or was already stopped, so Stop
            // then does nothing.
            if (m_cancellationToken != null)
            {
                m_cancellationToken.Cancel();

                if (m_connectionTask != null)
                {
                    // The loops only check the token between blocking calls such as
                    // WaitForConnection and ReadLine, so this wait is bounded by _timeout rather
                    // than by cancellation.
                    m_connectionTask.Wait(_timeout);
                }

                // Clearing both references lets a later Start create new ones and makes a repeated
                // Stop a no-op.
                m_cancellationToken = null;
                m_connectionTask = null;
            }
        }

        #endregion

        // override this function for custom messages or call the base when message detected
        // return value: false, message was not handled
        protected virtual bool MessageReceived(string id, string message, NamedPipeServerStream stream)
        {
            var env = message.Wrap();

            // Only the service's contract is callable: the methods of the interfaces it adds to this base class.
            var service = GetType();
            // Example: a subclass implementing a service interface with a GetStatus method keeps
            // only that interface after the base class's interfaces are removed, and
            // GetMethod("GetStatus") finds it. The first interface declaring the name wins, and an
            // overloaded name makes GetMethod throw AmbiguousMatchException.
            var method = service.GetInterfaces().Except(typeof(HostPipeService).GetInterfaces())
                .Select(i => i.GetMethod(env.Message.Method)).FirstOrDefault(m => m != null);

            // operation not supported -> send response
            if (method == null || !method.IsPublic)
            {
                // The reply is sent through SendResponse, so an unknown method does not end the
                // session unless the write itself fails.
                var response = new NotImplementedResponse { MethodName = env.Message.Method, IsNull = method == null, IsPublic = (method != null ? method.IsPublic : false) }.CreateXml();

                return SendResponse(id, response, stream);
            }

            var parameters = method.GetParameters();

            Message result = null;
            // Target methods take either no parameters or one parameter that receives the request
            // message. The result is cast to Message, and an exception from Invoke escapes this
            // method and the read loop.
            if (parameters.Length == 0)
            {
                result = (Message)method.Invoke(this, null);
            }
            else
            {
                result = (Message)method.Invoke(this, new[] { env.Message });
            }

            var xml = result.CreateXml();

            var ret = SendResponse(id, xml, stream);

            // GC if a lot of memory allocated in that response
            if (xml.Length >= 10000)
            {
                Log.Verbose(LogModule.Communication, "HostPipeService MessageReceived releasing memory");
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }

            return ret;
        }

        // send response for query
        // xml -> the response object as xml
        // packetID -> id of the request
        protected bool SendResponse(string id, string xml, NamedPipeServerStream stream)
        {
            Log.Spam(LogModule.Communication, "HostPipeService SendResponse (packet:" + id + ") " + PipeName);

            // If the client is gone, the service is cancelled or the stream is not writable, this
            // returns false, which makes the read loop end the session.
            if (stream.IsConnected && !m_cancellationToken.IsCancellationRequested && stream.CanWrite)
            {
                // Records the step reached (1 drain, 2 write, 3 flush) so the error log shows
                // which pipe call failed.
                int pipeCmd = 0;
                try
                {
                    Log.Spam(LogModule.Communication, "HostPipeService SendResponse wait for pipe..." + PipeName);
                    pipeCmd = 1;
                    // This is important: always prevent the client from timing-out while being blocked for execessive periods 
                    // at this point; if the client wants to stop deliberately it can always check for the cancellation token
                    // prior to placing the request
                    stream.WaitForPipeDrain();

                    // Tags the response with the request id so the client can match it to its
                    // request. Id "0" is used for the startup confirmation.
                    xml = MessageCoordinator.AssembleResponse(xml, id);

                    var data = m_encoding.GetBytes(xml);

                    pipeCmd = 2;
                    stream.Write(data, 0, data.Length);
                    Log.Spam(LogModule.Communication, "HostPipeService SendResponse: " + PipeName + " " + xml);

                    pipeCmd = 3;
                    stream.Flush();

                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Communication, "HostPipeService SendResponse (pipeCmd: " + pipeCmd + ") " + id + " error " + PipeName + " : " + ex.Message + "(" + xml + ")");
                    return false;
                }
            }
            else
            {
                Log.Error(LogModule.Communication, "HostPipeService SendResponse inactive " + PipeName);
                return false;
            }
        }

        #region Helper

        protected virtual void startCommunication()
        {
            // A fresh source is created before the task starts, so the loop and SendResponse see
            // this run's token.
            m_cancellationToken = new CancellationTokenSource();

            m_connectionTask = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
            {
                Log.Info(LogModule.Communication, "HostPipeService Communication started " + PipeName);

                // set ACL for local system and all users
                var ps = new PipeSecurity();
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, AccessControlType.Allow));
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, AccessControlType.Allow));

                while (!m_cancellationToken.IsCancellationRequested)
                {
                    // Each session gets a new instance with byte mode, 1024-byte buffers and the
                    // ACL above, which grants read/write only to built-in users and local system.
                    m_serverStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.WriteThrough, 1024, 1024, ps);

                    Log.Verbose(LogModule.Communication, "HostPipeService waiting... " + PipeName);
                    // Blocks until a client connects; the cancellation token is not observed here.
                    m_serverStream.WaitForConnection();
                    Log.Info(LogModule.Communication, "HostPipeService connected " + PipeName);

                    // messages are ended with the matching message ID
                    var reader = new System.IO.StreamReader(m_serverStream, m_encoding);

                    // send id=0 message to confirm that we are running
                    SendResponse("0", new DefaultResponse { Response = EResponse.DefaultResponseOK }.CreateXml(), m_serverStream);

                    string msgID;
                    string cur;

                    while (m_serverStream.IsConnected && !m_cancellationToken.IsCancellationRequested)
                    {
                        // ReadLine returns null at end of stream, for example when the client
                        // disconnects. ParseMessage splits the line into its id (msgID) and
                        // content.
                        cur = MessageCoordinator.ParseMessage(reader.ReadLine(), out msgID);

                        if (!string.IsNullOrEmpty(cur))
                        {
                            Log.Spam(LogModule.Communication, "HostPipeService received: " + PipeName + " " + cur);
                            // A false result, such as a failed write, ends this session.
                            if (!MessageReceived(msgID, cur, m_serverStream))
                            {
                                Log.Error(LogModule.Communication, "HostPipeService message failed -> break: " + PipeName + " " + cur);
                                break;
                            }
                        }
                        else
                        {
                            Log.Warning(LogModule.Communication, "HostPipeService message null or empty: " + PipeName + " " + cur);

                            // An empty line while still connected is logged and skipped, and
                            // reading continues.
                            if (!m_serverStream.IsConnected)
                            {
                                Log.Warning(LogModule.Communication, "HostPipeService not connected -> break: " + PipeName + " " + cur);
                                break;
                            }
                        }
                    }

                    Log.Info(LogModule.Communication, "HostPipeService close reader: " + PipeName);
                    // StreamReader.Close also closes the underlying m_serverStream, because the
                    // reader owns the stream by default.
                    reader.Close();

                    if (m_serverStream != null && m_serverStream.IsConnected)
                    {
                        Log.Info(LogModule.Communication, "HostPipeService disconnecting stream");
                        m_serverStream.Disconnect();
                    }

                    if (!m_persistent)
                    {
                        break;
                    }
                }
                Log.Info(LogModule.Communication, "HostPipeService closed: " + PipeName);

            }, m_cancellationToken.Token);

            Log.Verbose(LogModule.Communication, "HostPipeService startCommunication done " + PipeName);
        }


        #endregion


        #region IDisposable
        /// <summary>
        /// Does not stop the pipe; Stop has to be called separately, and subclasses may override
        /// this.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion

        #endregion
    }
}
