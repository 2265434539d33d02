/*
 * Sends ACP requests, responses and notifications through an IAcpMessageTarget and raises every
 * incoming message as a Received event. It also tracks requests that still await a reply. After a
 * successful request send, the request Id is stored with the local send time, and an incoming
 * response removes its Id. The periodic timer is started when a request is added and is stopped
 * when a response empties the table. When a send fails, or a tracked request outlives
 * requestTimeout, the channel builds an error Response with that request's Id and raises it
 * through Received, so subscribers handle it like a real reply. The pendingRequests table is
 * touched from the sending thread and from the receive and timer callbacks, and every access locks
 * on the table itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.Acp.Endpoints;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using ServiceStack.Text;
using Message = Dalrotia.Acp.Messages.Message;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(ICommunicatorChannel))]
    public class AcpCommunicatorChannel : ICommunicatorChannel, IChannel
    {
        private readonly IAcpMessageTarget acpMessageTarget;
        private readonly IPeriodicTimer periodicTimer;
        private readonly TimeSpan requestTimeout;

        /// <summary>
        /// The constructor used for composition, with a fixed five-minute timeout.
        /// </summary>
        [ImportingConstructor]
        public AcpCommunicatorChannel(IAcpMessageTarget acpMessageTarget, IPeriodicTimer periodicTimer)
            : this(acpMessageTarget, periodicTimer, TimeSpan.FromMinutes(5))
        {
        }

        /// <summary>
        /// Maps each request Id to DateTime.Now at send time. Dictionary.Add throws
        /// ArgumentException if the same Id is sent again while it is still pending.
        /// </summary>
        private readonly Dictionary<string, DateTime> pendingRequests = new Dictionary<string, DateTime>();

        /// <summary>
        /// Subscribes to the target and timer events here, so responses, server repeat queries and
        /// timer ticks are handled from construction on. The internal overload lets callers in the
        /// assembly choose the timeout.
        /// </summary>
        internal AcpCommunicatorChannel(IAcpMessageTarget acpMessageTarget, IPeriodicTimer periodicTimer, TimeSpan requestTimeout)
        {
            this.acpMessageTarget = acpMessageTarget;
            this.acpMessageTarget.MessageReceived += AcpMessageReceived;
            acpMessageTarget.ServerRepeatQueryReceived += OnServerRepeatQueryReceived;
            this.periodicTimer = periodicTimer;
            this.requestTimeout = requestTimeout;
            this.periodicTimer.Elapsed += CheckRequestsTimeout;
        }

        public event EventHandler<MessageReceivedEventArgs<Message>> Received;
        public event EventHandler<EventArgs> ServerRepeatQueryReceived;


        /// <summary>
        /// Only a successful send is tracked. A failed send is reported at once through
        /// HandleMessageResult, so it never also reaches the timeout path.
        /// </summary>
        public void Send(Request request)
        {
            var sendResult = acpMessageTarget.SendMessage(request);
            if (sendResult.Success)
            {
                AddPendingRequest(request);
            }
            HandleMessageResult(request.Id, sendResult);
        }

        public void Send(Response reponse)
        {
            var sendResult = acpMessageTarget.SendMessage(reponse);
            HandleMessageResult(reponse.Id, sendResult);
        }

        /// <summary>
        /// Notifications expect no reply, so they are not tracked and a failed send is not
        /// reported.
        /// </summary>
        public void Send(Notification notification)
        {
            acpMessageTarget.SendMessage(notification);
        }

        /// <summary>
        /// A failed send becomes a synthetic Response with status ServiceUnavailable, raised on
        /// Received.
        /// </summary>
        private void HandleMessageResult(string messageId, SendMessageResult sendMessageResult)
        {
            if (!sendMessageResult.Success)
            {
                InvokeAcpErrorMessage(messageId, "Could not send acp message", sendMessageResult.ErrorMessage, HttpStatusCode.ServiceUnavailable);
            }
        }

        /// <summary>
        /// The response is removed from the table before it is forwarded, so by the time
        /// subscribers see it, its Id is no longer pending.
        /// </summary>
        private void AcpMessageReceived(object sender, MessageReceivedEventArgs<Message> e)
        {
            RemovePendingRequest(e);
            Received.SafeInvoke(this, e);
        }

        private void AddPendingRequest(Request request)
        {
            lock (pendingRequests)
            {
                pendingRequests.Add(request.Id, DateTime.Now);
            }

            // The timer is started only when it is not already running, so later requests share
            // the running timer and do not restart it.
            if (!periodicTimer.IsRunning)
            {
                periodicTimer.Start(requestTimeout);
            }
        }

        private void RemovePendingRequest(MessageReceivedEventArgs<Message> e)
        {
            // Requests and notifications arriving from the server leave the table unchanged.
            // Removing an Id that is not pending is a no-op.
            if (!e.Message.IsResponse())
            {
                return;
            }

            lock (pendingRequests)
            {
                pendingRequests.Remove(e.Message.Id);
                if (pendingRequests.Count == 0)
                {
                    periodicTimer.Stop();
                }
            }
        }

        private void OnServerRepeatQueryReceived(object sender, EventArgs eventArgs)
        {
            ServerRepeatQueryReceived.SafeInvoke(this, eventArgs);
        }

        /// <summary>
        /// Wraps a single Error in a collection document, serializes it with ServiceStack into
        /// Payload, and marks the message as an ACP 1.0 Response with the original Id. Send
        /// failures and timeouts both use the code "UnableToDeliverMessage" and are told apart by
        /// status and title.
        /// </summary>
        private void InvokeAcpErrorMessage(string messageId, string title, string detail, HttpStatusCode statusCode)
        {
            var error = new Error { Detail = detail, Title = title, Code = "UnableToDeliverMessage" };
            var errorDocument = new CollectionResourceDocument<Error> { Errors = new List<Error> { error } };
            var acpMessage = new Message { Acp = "1.0", Type = Dalrotia.Acp.Messages.Enums.MessageType.Response, Id = messageId, StatusCode = statusCode, Payload = JsonSerializer.SerializeToString(errorDocument) };
            Received.SafeInvoke(this, new MessageReceivedEventArgs<Message>(acpMessage));
        }

        /// <summary>
        /// Expired entries are collected and removed under the lock. The error events are raised
        /// after the lock is released, so Received handlers do not run while other threads are
        /// blocked on the table.
        /// </summary>
        private void CheckRequestsTimeout(object sender, EventArgs eventArgs)
        {
            List<KeyValuePair<string, DateTime>> pendingTimeoutRequests;
            lock (pendingRequests)
            {
                // ToList copies the matches first, because removing keys while enumerating the
                // dictionary would throw. The >= test means that with a five-minute timeout, a
                // request exactly 5:00 old expires on this tick, while one 4:59 old waits for a
                // later tick.
                pendingTimeoutRequests =
                    pendingRequests.Where(request => (DateTime.Now.Subtract(request.Value) >= requestTimeout)).ToList();
                foreach (var pair in pendingTimeoutRequests)
                {
                    pendingRequests.Remove(pair.Key);
                }
            }

            foreach (var pair in pendingTimeoutRequests)
            {
                InvokeAcpErrorMessage(pair.Key, "Request timeout", "Request " + pair.Key + " timed out", HttpStatusCode.RequestTimeout);
            }
        }
    }
}
