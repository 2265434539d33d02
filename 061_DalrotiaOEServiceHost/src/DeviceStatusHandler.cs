/*
 * Answers DEV.GET_STATUS requests and pushes unsolicited status updates, building both from the
 * service status provider container. A checksum dictionary records the last known checksum per
 * service. Both paths share it, and each update locks on the dictionary itself. A request first
 * loads the checksums the client reports into it. Then every status read marks services changed
 * against it and overwrites it with the fresh checksums. Requests are answered through the
 * registered-user behavior. Change events go through the anonymous or the registered behavior,
 * depending on the OAuth validator, and only when something changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    internal class DeviceStatusHandler : IMessageHandler
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly IAcpOauthValidator acpOauthValidator;
        /// <summary>
        /// Maps each service key to the last checksum seen or sent; a service whose status entry is
        /// null gets a null value.
        /// </summary>
        private readonly Dictionary<string, string> oldChecksums = new Dictionary<string, string>();
        private readonly IMessageBroker messageBroker;
        private readonly IDeviceStatusChangeBehavior registeredUserDeviceStatusChangeBehavior;
        private readonly IDeviceStatusChangeBehavior anonymousUserDeviceStatusChangeBehavior;
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;
        private readonly ISessionManager sessionManager;

        internal DeviceStatusHandler(
            IServiceStatusProviderContainer serviceStatusProviderContainer,
            IDeviceStatusChangeBehavior registeredUserDeviceStatusChangeBehavior,
            IDeviceStatusChangeBehavior anonymousUserDeviceStatusChangeBehavior,
            ISessionManager sessionManager,
            IMessageBroker messageBroker,
            IAcpOauthValidator acpOauthValidator)
        {
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;
            this.registeredUserDeviceStatusChangeBehavior = registeredUserDeviceStatusChangeBehavior;
            this.anonymousUserDeviceStatusChangeBehavior = anonymousUserDeviceStatusChangeBehavior;
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            this.acpOauthValidator = acpOauthValidator;
            // From here on, change events on the container run HandleDeviceStatusChange,
            // independent of any incoming request.
            this.serviceStatusProviderContainer.DeviceStatusChanged += DeviceStatusProvider_DeviceStatusChanged;
            // Registers the device-status message descriptors with the shared MessageSerializer
            // before the broker can route DEV.GET_STATUS here.
            this.InitMessageDescriptors();
            this.messageBroker.RegisterMessageHandler(this, "DEV.GET_STATUS", null);
        }

        /// <summary>
        /// Exposes the live dictionary, not a copy; the same object is the lock for every checksum
        /// read and update.
        /// </summary>
        internal Dictionary<string, string> CheckSums => oldChecksums;

        public void HandleMessage(string command, string message, Session? session, MessageAcl messageAcl)
        {
            var currentLoggedOnUser = SessionUtils.GetCurrentLoggedOnUser();
            // With no logged-on user the request is dropped and no response is sent.
            if (currentLoggedOnUser == null)
            {
                return;
            }

            if (command != "DEV.GET_STATUS")
            {
                return;
            }

            // Client checksums are loaded first, so GetUpdatedDeviceStatus compares the fresh
            // status against what the requester says it already has.
            this.UpdateChecksums(command, message);

            var userSid = GetCurrentUserSid();

            var currentDeviceStatus = this.GetUpdatedDeviceStatus(userSid);

            // The raw message is parsed again only to get its Id; a non-null Id makes the behavior
            // send a response rather than a notification.
            var messageId = JsonSerializer.DeserializeFromString<Dalrotia.OE.WinCore.Interface.Message>(message)
                .Id;
            
            // The registered-user behavior is used here whether or not the user is anonymous; a
            // true result means the response was dispatched, and the checksums are rewritten from
            // the sent status.
            if (this.registeredUserDeviceStatusChangeBehavior.HandleDeviceStatusChange(messageId, currentDeviceStatus, session))
            {
                this.UpdateChecksums(currentDeviceStatus);
            }
        }

        private void DeviceStatusProvider_DeviceStatusChanged(object sender, EventArgs e)
        {
            HandleDeviceStatusChange();
        }

        private void HandleDeviceStatusChange()
        {
            // Without a valid token no notification is pushed and the stored checksums are left
            // untouched.
            if (!acpOauthValidator.HasValidToken())
            {
                return;
            }

            try
            {
                var userSid = GetCurrentUserSid();

                var currentDeviceStatus = this.GetUpdatedDeviceStatus(userSid);
                // If no service changed against the stored checksums, nothing is sent; the
                // checksums have still been refreshed by GetUpdatedDeviceStatus.
                if (currentDeviceStatus.HasChanged() == false)
                {
                    return;
                }

                (acpOauthValidator.IsAnonymous() ? anonymousUserDeviceStatusChangeBehavior : registeredUserDeviceStatusChangeBehavior)
                    .HandleDeviceStatusChange(messageId: null, currentDeviceStatus, sessionManager.GetActiveSession());
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so exceptions don't propagate back to the
                // code raising DeviceStatusChanged.
                logger.Value.Error(ex, "An error occured while getting or handling the device state.");
            }
        }

        /// <summary>
        /// Returns the active session's SID when that session is valid, an empty string when a
        /// session exists but is invalid, and the process owner's SID when there is no active
        /// session.
        /// </summary>
        private string GetCurrentUserSid()
        {
            var userSid = string.Empty;
            var session = sessionManager.GetActiveSession();
            if (session != null)
            {
                if (session.IsValid)
                {
                    userSid = session.UserSid;
                }
            }
            else
            {
                userSid = SessionUtils.GetProcessOwnerUserSid();
            }
            return userSid;
        }

        /// <summary>
        /// Reads the status, lets it mark each service changed against the stored checksums, then
        /// stores its checksums. Comparison and update happen under one lock, so a concurrent
        /// request or event can't slip in between them.
        /// </summary>
        private DeviceStatus GetUpdatedDeviceStatus(string userSid)
        {
            var currentDeviceStatus = this.serviceStatusProviderContainer.GetDeviceStatus();
            lock (this.CheckSums)
            {
                currentDeviceStatus.UpdateChangedStatus(this.CheckSums);
                this.UpdateChecksums(currentDeviceStatus);
            }
            return currentDeviceStatus;
        }

        protected void InitMessageDescriptors()
        {
            MessageSerializer.RegisterMessages(DeviceStatusMessages.MessageDescriptors);
        }

        /// <summary>
        /// Loads the checksums reported in a request's parameters. A message that doesn't
        /// deserialize to a JSON-object message, or one with null parameters, changes nothing. An
        /// empty parameter object clears every stored checksum.
        /// </summary>
        internal void UpdateChecksums(string command, string message)
        {
            if (MessageSerializer.DeSerializeMessage(command, message) is not WinCore.Interface.Message<JsonObject>
                    messageJson
                || messageJson.Parameters == null)
            {
                return;
            }

            lock (this.CheckSums)
            {
                if (!messageJson.Parameters.Keys.Any())
                {
                    this.CheckSums.Clear();
                    return;
                }

                foreach (var parameter in messageJson.Parameters)
                {
                    var key = parameter.Key;
                    var value = messageJson.Parameters.Object(key); //might be null
                    if (value != null)
                    {
                        // For example, parameters {"svcA": {"checksum": "x1"}} set
                        // CheckSums["svcA"] to "x1"; keys whose value yields null keep their old
                        // checksum.
                        this.CheckSums[key] = value["checksum"];
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the stored checksum of every service present in the status; services absent
        /// from it keep their previous entry.
        /// </summary>
        internal void UpdateChecksums(DeviceStatus deviceStatus)
        {
            lock (this.CheckSums)
            {
                foreach (var entry in deviceStatus)
                {
                    string key = entry.Key;
                    IServiceStatus? value = entry.Value;
                    if (value == null)
                    {
                        this.CheckSums[key] = null;
                    }
                    else
                    {
                        this.CheckSums[key] = value.CheckSum;
                    }
                }
            }
        }
    }
}
