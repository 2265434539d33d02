/*
 * Sends service deploy requests through the message broker and turns the broker's reply into
 * analytics events and OnDeployError or OnDeploySuccess notifications. Each request registers this
 * instance as the response handler, so HandleMessage receives the outcome. The service id is kept
 * in a single field, so every reply is reported against the id of the most recently sent request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.Mixpanel;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore.Utility
{
    [Export(typeof(IDeployRequestSender))]
    public class DeployRequestSender : IDeployRequestSender, IMessageHandler
    {
        private readonly Dalrotia.Mixpanel.IEventTracker eventTracker;
        private readonly IMessageBroker messageBroker;
        private string lastSendServiceId;

        /// <summary>
        /// MEF uses this constructor and supplies the shared Mixpanel tracker; the two-argument
        /// constructor lets callers pass their own tracker.
        /// </summary>
        [ImportingConstructor]
        public DeployRequestSender(IMessageBroker messageBroker)
            : this(messageBroker, OeMixpanelEventTracker.Instance)
        {
        }

        public DeployRequestSender(IMessageBroker messageBroker, Dalrotia.Mixpanel.IEventTracker eventTracker)
        {
            this.messageBroker = messageBroker;
            this.eventTracker = eventTracker;
        }

        public event EventHandler<DeployErrorEventArgs> OnDeployError;

        public event EventHandler<DeployRequestSuccessEventArgs> OnDeploySuccess;

        public void SendDeployRequest(string serviceIdentifier, string deploySource)
        {
            // Passes an empty dictionary rather than null for the custom properties.
            SendDeployRequest(serviceIdentifier, deploySource, new Dictionary<string, string>());
        }

        public void SendDeployRequest(string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties)
        {
            // Set before dispatch so the id is already in place when the reply arrives on the
            // callback thread.
            lastSendServiceId = serviceIdentifier;
            Message<ServiceDeployRequestPayload> message = CommonMessages.GetServiceDeployRequestMessage(serviceIdentifier, deploySource, customProperties);
            messageBroker.DispatchRequestAsync(message, null, this);
        }

        private void TrackDeployRequest(string bundleId)
        {
            // Success and error reports share one event name and are told apart by the Type
            // property.
            var properties = new Dictionary<string, object>
                                 {
                                     { "Bundle ID", bundleId },
                                     { "Type", "Success" }
                                 };

            eventTracker.TrackEventAsync(@"Launcher Deploy Request", properties);
        }

        private void TrackErrorDeployRequest(string bundleId, string errorMessage)
        {
            var properties = new Dictionary<string, object>
                                 {
                                     { "Bundle ID", bundleId },
                                     { "Type", "Error" },
                                     { "Error Message", errorMessage }
                                 };

            eventTracker.TrackEventAsync(@"Launcher Deploy Request", properties);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Only these three commands are acted on; any other command is ignored without raising
            // an event.
            if (command.Equals("BACKEND.SEND_MESSAGE.ERROR"))
            {
                // A backend send failure is reported as TIMEOUT, and the backend's own error text
                // is passed to tracking.
                SendBackendErrorMessage sendBackendErrorMessage =
                    JsonSerializer.DeserializeFromString<SendBackendErrorMessage>(message);
                TrackErrorDeployRequest(lastSendServiceId, sendBackendErrorMessage.ErrorMessage);
                OnDeployError.SafeInvoke(this, new DeployErrorEventArgs(DeployErrorResult.TIMEOUT));
            }
            else if (command.Equals("SVC.DEPLOY_REQUEST.ERROR"))
            {
                // This reply is not parsed, so a fixed message is tracked and the result is
                // NOT_APPROVED.
                TrackErrorDeployRequest(lastSendServiceId, "Error message received from backend.");
                OnDeployError.SafeInvoke(this, new DeployErrorEventArgs(DeployErrorResult.NOT_APPROVED));
            }
            else if (command.Equals("SVC.DEPLOY_REQUEST.SUCCESS"))
            {
                // Tracking runs before the payload is deserialized, so a success is recorded even
                // if deserialization then throws.
                TrackDeployRequest(lastSendServiceId);

                var serviceDeployRequestSuccessMessage =
                    JsonSerializer
                        .DeserializeFromString<Message<ServiceDeployRequestSuccessPayload>>(message);

                OnDeploySuccess.SafeInvoke(
                    this,
                    new DeployRequestSuccessEventArgs(serviceDeployRequestSuccessMessage.Parameters, lastSendServiceId));
            }
        }
    }
}
