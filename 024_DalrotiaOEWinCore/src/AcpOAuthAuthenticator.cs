/*
 * Requests an OAuth token over a shared communicator channel and reports the outcome through the
 * Authenticated event. Authenticate attaches OnReceived to the channel, sends a GET for the
 * backend token URL and records the request id. OnReceived skips replies with any other id; on a
 * match it clears the in-progress flag, detaches itself, converts the message into event args and
 * raises the event. A token's expiration is set from ExpiresIn, counted from the current UTC time.
 */
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Message = Dalrotia.Acp.Messages.Message;
namespace Dalrotia.OE.WinCore
{
    public class AcpOAuthAuthenticator : IAcpOAuthAuthenticator
    {
        private readonly ICommunicatorChannel communicatorChannel;        

        /// <summary>
        /// Id of the most recent token request; OnReceived compares each incoming message against
        /// it, so other traffic on the channel is skipped.
        /// </summary>
        private string lastRequestId;

        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Set by Authenticate and cleared only in OnReceived when the matching reply arrives;
        /// while true, further Authenticate calls return without sending.
        /// </summary>
        private bool authenticationInProgress;

        public AcpOAuthAuthenticator(ICommunicatorChannel communicatorChannel)
        {
            this.communicatorChannel = communicatorChannel;
        }

        private void OnReceived(object sender, MessageReceivedEventArgs<Message> acpMessageReceivedEventArgs)
        {
            if (this.lastRequestId != acpMessageReceivedEventArgs.Message.Id)
            {
                this.logger.Value.Warn("No authentication message received. The message will be ignored.");

                return;
            }

            this.authenticationInProgress = false;

            // Unregister the event handler to prevent multiple calls later on
            this.communicatorChannel.Received -= this.OnReceived;

            var e = this.GetEventArgsFromAcpMessage(acpMessageReceivedEventArgs.Message);

            if (e.AcpOAuthToken != null)
            {
                this.logger.Value.Debug("Authentication successfull.");

                // Example: an ExpiresIn of 3600 gives an expiry one hour after this reply was
                // processed, in UTC.
                e.AcpOAuthToken.ExpirationDate = DateTime.UtcNow.AddSeconds(e.AcpOAuthToken.ExpiresIn);
            }
            else
            {
                string errorMessage = string.Empty;

                // Appends each error as " Title: x. Detail: y." to the text built so far, so two
                // errors appear in list order in one line.
                e.Errors.ForEach(x => errorMessage = string.Format("{0} Title: {1}. Detail: {2}.", errorMessage, x.Title, x.Detail));

                this.logger.Value.Warn("Authentication failed. {0}.", errorMessage);
            }

            this.Authenticated.SafeInvoke(this, e);
        }

        /// <summary>
        /// Checks in order: a missing payload gives a synthetic error; data with attributes gives a
        /// token; otherwise the payload's error list; otherwise a synthetic error. A payload with
        /// both attributes and errors is therefore treated as a success.
        /// </summary>
        private AcpOAuthEventArgs GetEventArgsFromAcpMessage(Message message)
        {
            var receivedResponse = new Response<AcpOAuthToken>(message);

            if (receivedResponse.Payload == null)
            {
                return new AcpOAuthEventArgs(
                    new List<Error>()
                    {
                        new Error() { Title = "No valid message received.", Detail = "Message does not contain a valid payload" }
                    });
            }

            if (receivedResponse.Payload.Data != null && receivedResponse.Payload.Data.Attributes != null)
            {
                return new AcpOAuthEventArgs(receivedResponse.Payload.Data.Attributes);
            }

            if (receivedResponse.Payload.Errors != null)
            {
                return new AcpOAuthEventArgs(receivedResponse.Payload.Errors);
            }

            return new AcpOAuthEventArgs(
                new List<Error>()
                {
                    new Error() { Title = "No valid error message received.", Detail = "Message does not contain a valid Errors list" }
                });
        }

        public event EventHandler<AcpOAuthEventArgs> Authenticated;

        public void Authenticate(string partnerId, string deviceId)
        {
            this.logger.Value.Debug("Authentication started.");

            if (this.authenticationInProgress)
            {
                // do not start a new authentication if current one is in progress.
                return;
            }

            this.authenticationInProgress = true;

            // Attached before sending, so the reply cannot arrive while no handler is listening.
            this.communicatorChannel.Received += this.OnReceived;

            // Example: partner "p1" and device "d7" give
            // "/oauth/token?access_token=wa-launcher-p1-d7".
            var relativeUrl = string.Format("/oauth/token?access_token=wa-launcher-{0}-{1}", partnerId, deviceId);

            // send request for new token
            var request = Request.Create("GET", "backend", relativeUrl);

            // Recorded before Send so the id is already in place when OnReceived matches the
            // reply.
            this.lastRequestId = request.Id;

            ((IChannel)this.communicatorChannel).Send(request);
        }
    }
}
