/*
 * Sends GET /v2/ping to "backend" through the message broker. SendAsync ignores the reply. Send
 * blocks until a reply arrives or the timeout passes, which is five minutes by default.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.Communicator.Interface;

namespace Dalrotia.OE.Communicator {
  [Export(typeof(IPingSender))]
  public class PingSender : IPingSender {
    private readonly IAcpMessageBroker acpMessageBroker;
    private readonly TimeSpan timeout;

    [ImportingConstructor]
    public PingSender(IAcpMessageBroker acpMessageBroker) :
      this(acpMessageBroker, TimeSpan.FromMinutes(5)) {
    }

    /// <summary>
    /// This constructor lets the caller choose the wait timeout.
    /// </summary>
    internal PingSender(IAcpMessageBroker acpMessageBroker, TimeSpan timeout) {
      this.acpMessageBroker = acpMessageBroker;
      this.timeout = timeout;
    }

    public void SendAsync() {
      var request = CreatePingRequest();

      acpMessageBroker.DispatchRequest(
        request,
        response => { });
    }

    public bool Send() {
      var waitHandler = new AutoResetEvent(false);
      var successResponseReceived = false;

      var request = CreatePingRequest();

      acpMessageBroker.DispatchRequest(
        request,
        response => {
          // Only a 200 OK status counts as success; any other status leaves the result false.
          successResponseReceived = response.StatusCode == HttpStatusCode.OK;

          // It's possible that we have already timed out at this point
          if (waitHandler.SafeWaitHandle != null &&
              !waitHandler.SafeWaitHandle.IsClosed) {
            waitHandler.Set();
          }
        });

      // WaitOne returns on Set or when the timeout ends. If no reply has come by then, the result
      // stays false.
      waitHandler.WaitOne(timeout);
      // The handle is closed here, which is why the callback checks IsClosed before calling Set.
      waitHandler.Close();

      return successResponseReceived;
    }

    private Request CreatePingRequest() {
      return Request.Create(
        "GET",
        "backend",
        "/v2/ping");
    }
  }
}
