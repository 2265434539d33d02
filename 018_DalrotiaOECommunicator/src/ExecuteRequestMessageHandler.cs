/*
 * Holds one pending request and waits for its reply. Enable stores the sent message's id,
 * IsResponse tests incoming messages against it, and HandleMessage stores the reply, clears the id
 * and signals EventHandle, so a waiting thread can then read Message and Response.
 */
using System;
using System.Threading;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator {
  internal class ExecuteRequestMessageHandler :
    Dalrotia.OE.WinCore.Interface.IMessageHandler {
    private string messageId;

    public ExecuteRequestMessageHandler() {
      // Auto-reset means one Set releases a single waiting thread, and then the handle resets
      // itself.
      EventHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
    }

    public EventWaitHandle EventHandle { get; private set; }
    public string Message { get; private set; }
    public string Response { get; private set; }

    public void HandleMessage(string response, string message,
      Dalrotia.OE.WinCore.Interface.Session session,
      Dalrotia.OE.WinCore.Interface.MessageAcl messageAcl) {
      Response = response;
      Message = message;
      // The id is cleared before signalling, so IsResponse returns false once the reply has been
      // taken.
      Disable();
      EventHandle.Set();
    }

    public void Disable() {
      messageId = string.Empty;
    }

    public void Enable(
      Dalrotia.OE.WinCore.Interface.Message message) {
      messageId = message.Id;
    }

    public bool IsEnabled() {
      return !string.IsNullOrEmpty(messageId);
    }

    public bool IsResponse(
      Dalrotia.OE.WinCore.Interface.Message message) {
      if (!IsEnabled()) {
        return false;
      }

      // Because && binds tighter than ||, any command starting with "SERVER." matches. Any other
      // message must be a RESPONSE that carries the stored id.
      return message.Command.StartsWith("SERVER.") || message.MessageType == Dalrotia.OE.WinCore.Interface.Message.Type.RESPONSE && message.Id == messageId;
    }
  }
}
