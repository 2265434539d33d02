/*
 * Hosts a named-pipe server that exposes the public methods of a parent object to local clients
 * through a line-based request/reply exchange. Start schedules a background loop that opens a pipe
 * instance, waits for a client, and lets the subclass vet it. An accepted client gets a greeting
 * that carries a fresh access token, and then one message is read per line. Each message is
 * resolved by name through reflection on ParentType, checked against that token, invoked on
 * ParentObject, and answered under its request id. Stop cancels the loop and clears the token; the
 * cancellation source, task and token are shared between these calls and the worker.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Interface;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TaskFactory = Dalrotia.PrivacyPal.Core.CommonUtils.TaskFactory;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
  /// <summary>
  /// Subclasses supply only the client check. ParentType and ParentObject must be set before a
  /// client sends its first message, because dispatch reads them without any check.
  /// </summary>
  public abstract class HostPipeServiceBase : ServiceCommunicationBase, IHostPipeService
  {
    /// <summary>
    /// Milliseconds that Stop waits for the listener task before letting it go.
    /// </summary>
    protected const int _timeout = 15000;
    protected Task m_connectionTask;
    /// <summary>
    /// UTF-8 without a byte-order mark, used both to read requests and to encode replies.
    /// </summary>
    protected Encoding m_encoding = new UTF8Encoding();

    /// <summary>
    /// Called after a client connects and before anything is written; returning false drops that
    /// client without sending the greeting.
    /// </summary>
    protected abstract bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream);

    #region implementation

    protected CancellationTokenSource m_cancellationToken { get; set; }
    /// <summary>
    /// When false, the listener serves a single connection and then ends; when true, it opens a new
    /// pipe instance after each session.
    /// </summary>
    protected bool m_persistent { get; set; }

    public string RegistrationName { get; private set; }
    public virtual void SetRegistrationName(string name)
    {
      this.RegistrationName = name;
    }

    public string PipeName { get; set; }
    public string AccessToken { get; set; }

    #endregion implementation

    void IHostPipeService.Start()
    {
      // This only schedules the listener task; the token assigned next is read by the worker when
      // it greets a connected client.
      this.StartCommunication();
      this.AccessToken = Guid.NewGuid().ToString();
    }

    void IHostPipeService.Stop()
    {
      if (this.m_cancellationToken != null)
      {
        this.m_cancellationToken.Cancel();
        if (m_connectionTask != null)
        {
          // Waits at most _timeout milliseconds; the task reference is then dropped whether or not
          // the task has finished.
          this.m_connectionTask.Wait(_timeout);
        }

        // The worker loops test the source for null as well as for cancellation, so clearing it
        // also ends them.
        this.m_cancellationToken = null;
        this.m_connectionTask = null;
      }
      // With no token, MessageTokenValid rejects every request.
      this.AccessToken = null;
    }

    /// <summary>
    /// Grants data, attribute and permission read/write plus Synchronize to built-in users,
    /// authenticated users, LocalSystem and LocalService, and full control only to the account
    /// running this process.
    /// </summary>
    private PipeSecurity GetPipeSecurity()
    {
      PipeSecurity pipeSecurity = new PipeSecurity();
      pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      return pipeSecurity;
    }

    protected virtual void StartCommunication()
    {
      this.m_cancellationToken = new CancellationTokenSource();
      // The enclosing method's name and the cancellation token are passed along with the worker
      // delegate.
      this.m_connectionTask = TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, (() =>
      {
        Log.Verbose(LogModule.PrivacyPal, "HostPipeService Communication started " + this.PipeName);
        while (this.m_cancellationToken != null && !this.m_cancellationToken.IsCancellationRequested)
        {
          // Each session gets a fresh pipe instance: -1 allows the maximum number of server
          // instances, it uses byte mode with 1024-byte buffers, and it takes the descriptor from
          // GetPipeSecurity.
          using (NamedPipeServerStream serverStream = new NamedPipeServerStream(this.PipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous, 1024, 1024, GetPipeSecurity()))
          {
            Log.Verbose(LogModule.PrivacyPal, "HostPipeService waiting... " + this.PipeName);

            // A failed wait yields false; the session is then skipped and, when persistent, a new
            // instance is opened.
            bool connected = WaitForConnectionErrorHandled(serverStream);
            Log.Verbose(LogModule.PrivacyPal, "HostPipeService connected " + this.PipeName);


            if (connected && ClientIsAllowedToConnect(serverStream))
            {
              var reader = new StreamReader(serverStream, this.m_encoding);
         
              // The greeting always uses packet id 0 and carries the access token that the client
              // must return in later messages.
              SendResponse("0", new DefaultResponse () {Token = AccessToken, Response = EResponse.Success} .CreateXml(), serverStream);

              while (serverStream.IsConnected && this.m_cancellationToken != null && !this.m_cancellationToken.IsCancellationRequested)
              {
                string id;
                // ParseMessage separates the raw line into the message body and the request id
                // that tags the reply.
                string message = MessageCoordinator.ParseMessage(reader.ReadLine(), out id);
                if (string.IsNullOrEmpty(message) == false)
                {
                  Log.Spam(LogModule.PrivacyPal, "HostPipeService received: " + PipeName + " " + message);

                  // A false result means the reply could not be sent, so the session ends.
                  if (MessageReceived(id, message, serverStream))
                  {
                    continue;
                  }
                  else
                  {
                    Log.Error(LogModule.PrivacyPal, "HostPipeService message failed -> break: " + this.PipeName + " " + message);
                    break;
                  }
                }
                else
                {
                  Log.Spam(LogModule.PrivacyPal, "HostPipeService message null or empty: " + this.PipeName + " " + message);
                  // An empty line on a live pipe is ignored; only a broken pipe raises
                  // ConnectionLost and ends the session.
                  if (serverStream.IsConnected == false)
                  {
                    this.ConnectionLost?.Invoke(this, EventArgs.Empty);
                    Log.Warning(LogModule.PrivacyPal, "HostPipeService not connected -> break: " + this.PipeName + " " + message);
                    break;
                  }
                }
              }
              Log.Verbose(LogModule.PrivacyPal, "HostPipeService close reader: " + PipeName);
              reader.Close();
            }
            else if (connected) // not allowed
            {
              Log.Error(LogModule.PrivacyPal, "HostPipeService not Dalrotia process " + PipeName);
            }

            if (serverStream != null && serverStream.IsConnected)
            {
              Log.Verbose(LogModule.PrivacyPal, "HostPipeService disconnecting stream");
              serverStream.Disconnect();
            }


            if (m_persistent == false)
            {
              break;
            }
          }
        }
        Log.Verbose(LogModule.PrivacyPal, "HostPipeService closed: " + this.PipeName);
      }), this.m_cancellationToken.Token);

      Log.Verbose(LogModule.PrivacyPal, "HostPipeService startCommunication done " + this.PipeName);
    }



    /// <summary>
    /// Writes one reply only while the pipe is connected, writable and not cancelled; otherwise it
    /// logs and returns false. pipeState records the last step reached (1 drain, 2 write, 3 flush),
    /// so the error log shows where the send failed.
    /// </summary>
    protected bool SendResponse(string id, string xml, NamedPipeServerStream stream)
    {
      Log.Spam(LogModule.PrivacyPal, "HostPipeService SendResponse (packet:" + id + ") " + PipeName);
      if (stream.IsConnected && this.m_cancellationToken != null && this.m_cancellationToken.IsCancellationRequested == false && stream.CanWrite)
      {
        int pipeState = 0;
        try
        {
          Log.Spam(LogModule.PrivacyPal, "HostPipeService SendResponse wait for pipe..." + PipeName);
          pipeState = 1;
          // Blocks until the client has read everything already written.
          stream.WaitForPipeDrain();

          // The id is attached here so the client can match the reply to its request.
          xml = MessageCoordinator.AssembleResponse(xml, id);

          var content = this.m_encoding.GetBytes(xml);

          pipeState = 2;
          stream.Write(content, 0, content.Length);

          Log.Spam(LogModule.PrivacyPal, "HostPipeService SendResponse: " + PipeName + " " + xml);

          pipeState = 3;
          stream.Flush();

          return true;
        }
        catch (Exception exc)
        {
          Log.Error(LogModule.PrivacyPal, "HostPipeService SendResponse (pipeCmd: " + pipeState + ") " + id + " error " + PipeName + " : " + exc.Message + "(" + xml + ")");
          return false;
        }
      }
      else
      {
        Log.Error(LogModule.PrivacyPal, "HostPipeService SendResponse inactive " + PipeName);
        return false;
      }
    }

    /// <summary>
    /// Returns the SendResponse result, so a false value ends the session in the listener loop.
    /// </summary>
    protected virtual bool MessageReceived(string id, string message, NamedPipeServerStream stream)
    {
      MessageEnvelope envelope = message.Wrap();

      // Interfaces are searched first, in the order GetInterfaces returns them, and the first one
      // that declares the name wins; ParentType itself is the fallback.
      var interfaces = this.ParentType.GetInterfaces();
      var method = default(System.Reflection.MethodInfo);
      foreach ( var i in interfaces)
      {
        method = i.GetMethod(envelope.Message.Method);
        if (method != null) break;
      }

      if (method == null)
      { 
      method = this.ParentType.GetMethod(envelope.Message.Method);
      }
      else Log.Verbose(LogModule.PrivacyPal, "Found method in interfaces: " +  PipeName);

      // An unresolved or non-public name gets a NotImplementedResponse that reports which of the
      // two checks failed; this happens before the token is checked.
      if (method == null || !method.IsPublic)
      {
        return this.SendResponse(id, new NotImplementedResponse { MethodName = envelope.Message.Method, IsNull = method == null, IsPublic = method != null && method.IsPublic }.CreateXml(), stream);
      }

      if (this.MessageTokenValid(envelope.Message.Token) == false)
      {
        Log.Error(LogModule.PrivacyPal, string.Format("Unknown token for pipe {0}: {1}", this.PipeName, envelope.Message.Token));
        return this.SendResponse(id, new DefaultResponse { Response = EResponse.Failure }.CreateXml(), stream);
      }

      var parameters = method.GetParameters();

      Message response = null;
      try
      {
        // Target methods take either no argument or a single one, the request Message itself.
        if (parameters.Length == 0)
        {
          response = (Message)method.Invoke(this.ParentObject, null);
        }
        else
        {
          response = (Message)method.Invoke(this.ParentObject, new object[] { envelope.Message });
        }
      }
      catch (Exception exc)
      {
        // An invocation error is only logged; response stays null and the client gets a Failure
        // reply.
        Log.Error(LogModule.PrivacyPal, "HostPipeService MessageReceived invoke error " + PipeName + " " + envelope.Message.Method + " : " + exc.Message);
      }

      if (response == null)
      {
        return this.SendResponse(id, new DefaultResponse { Response = EResponse.Failure }.CreateXml(), stream);
      }

      var responseXml = response.CreateXml();
      var ok = this.SendResponse(id, responseXml, stream);
      // A reply of 10000 characters or more forces a full garbage collection after it is sent; for
      // example, a 12000-character reply does and a 9999-character one does not.
      if(responseXml.Length >= 10000)
      {
        Log.Verbose(LogModule.PrivacyPal, "HostPipeService MessageReceived releasing memory");
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
      }
      return ok;
    }

    /// <summary>
    /// Turns any failure of the blocking wait into false, so the listener loop carries on instead
    /// of faulting.
    /// </summary>
    private bool WaitForConnectionErrorHandled(NamedPipeServerStream stream)
    {
      try
      {
        stream.WaitForConnection();
        return true;
      }
      catch(Exception ex)
      {
        Log.Verbose(LogModule.PrivacyPal, "HostPipeService WaitForConnection error: " + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Raised on the listener thread when a read returns nothing and the pipe has disconnected.
    /// </summary>
    public event EventHandler ConnectionLost;

    public Type ParentType { get; set; }
    public object ParentObject { get; set; }
    /// <summary>
    /// Requires both tokens to be non-blank and an exact, case-sensitive match; for example, every
    /// token fails once Stop has cleared AccessToken.
    /// </summary>
    protected virtual bool MessageTokenValid(string token)
    {
      return string.IsNullOrWhiteSpace(token) == false &&
        string.IsNullOrWhiteSpace(this.AccessToken) == false &&
        token.Equals(this.AccessToken);
    }
  }
}
