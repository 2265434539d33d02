/*
 * Listens on a named pipe for 4-byte integers and keeps the most recent one as the foreground
 * process id. A background task accepts a client, reads four bytes at a time, disconnects when the
 * client closes and then waits for the next client. GetForegroundPid returns whatever value
 * arrived last. Dispose closes the pipe and clears the field that keeps the loop running.
 */
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Utilities
{
  public class ClientPipe : IDisposable
  {
    /// <summary>
    /// Written by the pipe task and read by GetForegroundPid; 0 until a full value has arrived.
    /// </summary>
    private int _pid;
    private NamedPipeServerStream _server;

    public ClientPipe()
    {
      PipeSecurity pipeSecurity = GetPipeSecurity();
      // Only one server instance is created here, with a 256-byte input buffer and no output
      // buffer. Byte mode gives no message boundaries, so values are framed purely by four-byte
      // reads.
      _server = new NamedPipeServerStream("DalrotiaRealTimeOptimizer", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous, 256, 0, pipeSecurity);
      Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory.Start("ClientPipe", () =>
      {
        byte[] numArray = new byte[4];
        try
        {
          // Runs until Dispose nulls _server; any exception ends the task after a warning, and
          // nothing further is read.
          while (_server != null)
          {
            if (!_server.IsConnected)
              _server.WaitForConnection();
            // BitConverter uses the machine's byte order, so the client must write the int in that
            // same order.
            int bytesRead = _server.Read(numArray, 0, 4);
            // A read of 1 to 3 bytes is dropped and the next read starts fresh. A read of 0 bytes
            // means the client has closed, so the pipe is disconnected and the loop waits for a
            // new connection.
            if (bytesRead == 4)
              _pid = BitConverter.ToInt32(numArray, 0);
            else if (bytesRead == 0)
              _server.Disconnect();
          }
        }
        catch (Exception ex)
        {
          Log.Warning(LogModule.RTO, ex.Message);
        }
      });
    }

    /// <summary>
    /// Grants built-in Users, Authenticated Users, LocalSystem and LocalService read and write
    /// access to data and attributes, plus read-permissions and synchronize, and gives the identity
    /// running this process full control.
    /// </summary>
    private static PipeSecurity GetPipeSecurity()
    {
      PipeSecurity pipeSecurity = new PipeSecurity();
      pipeSecurity.AddAccessRule(new PipeAccessRule((IdentityReference) new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, (SecurityIdentifier) null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule((IdentityReference) new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, (SecurityIdentifier) null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule((IdentityReference) new SecurityIdentifier(WellKnownSidType.LocalSystemSid, (SecurityIdentifier) null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      pipeSecurity.AddAccessRule(new PipeAccessRule((IdentityReference) new SecurityIdentifier(WellKnownSidType.LocalServiceSid, (SecurityIdentifier) null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow));
      return pipeSecurity;
    }

    public int GetForegroundPid() => _pid;

    /// <summary>
    /// Nulling _server after closing stops the reader loop at its next check.
    /// </summary>
    public void Dispose()
    {
      _server.Close();
      _server.Dispose();
      _server = (NamedPipeServerStream) null;
    }
  }
}
