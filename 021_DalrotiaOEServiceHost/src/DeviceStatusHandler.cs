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
    /// <summary>
    /// Is responsible for handling device status request messages from the webapp.
    /// Devices may be handled differently based on encapsulated feature implementation (implemented in e.g. AV and Speedup module implementations).
    ///  See for instance AV.DeviceConnector or Speedup.DeviceConnector for concrete examples.
    /// </summary>
    class DeviceStatusHandler : IMessageHandler, IDisposable
    {
        readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Last known checksum per service identifier. Statuses still matching it are sent as
        /// NoChange. This dictionary also serves as the lock for every access to it.
        /// </summary>
        readonly Dictionary<string, string> oldChecksums = new Dictionary<string, string>();

        private readonly ICommunicator communicator;
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;
        private readonly IDeviceStatusChangeBehavior registeredUserDeviceStatusChangeBehavior;
        private readonly IDeviceStatusChangeBehavior anonymousUserDeviceStatusChangeBehavior;

        /// <summary>
        /// Delay used while waiting for a user session. The constructor sets it to 2 seconds.
        /// </summary>
        internal TimeSpan PostponeHandleDeviceStatusChangeTimeSpan { get; set; }

        internal Dictionary<string, string> CheckSums { get {return oldChecksums; } }

        IOneShotTimer handleDeviceStatusChangeTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceStatusHandler" /> class.
        /// </summary>
        /// <param name="serviceStatusProviderContainer">The service status provider container.</param>
        /// <param name="communicator">The communicator to register and handle incoming messages and to push outgoing messages.</param>
        /// <param name="registeredUserDeviceStatusChangeBehavior">Specifies what should happen with a status change if a user is authenticated at the Portal.</param>
        /// <param name="anonymousUserDeviceStatusChangeBehavior">Specifies what should happen with a status change otherwise.</param>
        internal DeviceStatusHandler(IServiceStatusProviderContainer serviceStatusProviderContainer, ICommunicator communicator, IDeviceStatusChangeBehavior registeredUserDeviceStatusChangeBehavior, IDeviceStatusChangeBehavior anonymousUserDeviceStatusChangeBehavior)
        {
            PostponeHandleDeviceStatusChangeTimeSpan = TimeSpan.FromSeconds(2);
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;
            this.registeredUserDeviceStatusChangeBehavior = registeredUserDeviceStatusChangeBehavior;
            this.anonymousUserDeviceStatusChangeBehavior = anonymousUserDeviceStatusChangeBehavior;
            this.communicator = communicator;

            this.serviceStatusProviderContainer.DeviceStatusChanged += DeviceStatusProvider_DeviceStatusChanged;

            // Descriptors must be registered before incoming messages arrive, or DEV_GETSTATUS
            // cannot be deserialized into Message<JsonObject>.
            InitMessageDescriptors();
            this.communicator.RegisterMessageHandler(this, DeviceStatusMessages.DEV_GETSTATUS);
        }



        /// <summary>
        /// Handles the message.
        /// </summary>
        /// <param name="command">Name of the command.</param>
        /// <param name="message">The message.</param>
        /// <param name="messageAcl">The message ACL which contains information about allowed sources for this message. For instance this property restricts that only the webapp component can send "logonUser" messages for security reasons.</param>
        public void HandleMessage(string command, string message, MessageAcl messageAcl = MessageAcl.AnySource)
        {
            // If no user is logged on, we can not deliver and calculate messages
            if (SessionUtils.GetCurrentLoggedOnUser() == null)
                return;

            if (command != DeviceStatusMessages.DEV_GETSTATUS)
            {
                return;
            }

            // Takes the portal's checksums first, so statuses it already has are marked NoChange
            // by GetUpdatedDeviceStatus.
            UpdateChecksums(command, message);
            var deviceStatus = GetUpdatedDeviceStatus();

            //only update the checksums if the message where really delivered to a user
            if (registeredUserDeviceStatusChangeBehavior.HandleDeviceStatusChange(deviceStatus))
            {
                UpdateChecksums(deviceStatus);
            }
        }

        private void DeviceStatusProvider_DeviceStatusChanged(object sender, EventArgs e)
        {
            HandleDeviceStatusChange();
        }

        /// <summary>
        /// Runs both from the provider event and from the timer. Without an active session it
        /// re-arms the timer, so it keeps retrying at the set interval until a session exists.
        /// </summary>
        private void HandleDeviceStatusChange()
        {
            if (!SessionUtils.HasActiveUserSession())
            {
                PostponeHandleDeviceStatusChange();
                return;
            }

            // Dropped once a session exists, so a later postpone creates a fresh timer.
            if (handleDeviceStatusChangeTimer != null)
            {
                handleDeviceStatusChangeTimer.Dispose();
                handleDeviceStatusChangeTimer = null;
            }

            try
            {
                // This already stores the new checksums, whichever behaviour runs below or if none
                // does.
                var deviceStatus = GetUpdatedDeviceStatus();
                if (!deviceStatus.HasChanged())
                {
                    return;
                }

                // When not connected and authentication is still possible, the change is not
                // handled at all.
                if (communicator.GetConnectionState() == ConnectionState.Connected)//No authentication needed here
                {
                    registeredUserDeviceStatusChangeBehavior.HandleDeviceStatusChange(deviceStatus);
                }
                else if (!communicator.CanUserAuthenticate())//Don't handle requests at this state, wait until either AuthenticationState becomes authenticated or we are not logged on anymore.
                {
                    anonymousUserDeviceStatusChangeBehavior.HandleDeviceStatusChange(deviceStatus);
                }
            }
            catch (Exception exception)
            {
                // Logged and not rethrown, since callers are the status event and the timer.
                logger.Value.Error(exception, "An error occured while getting or handling the device state.");
            }
        }

        private void PostponeHandleDeviceStatusChange()
        {
            // The Elapsed handler is attached only when the timer is created, so repeated
            // postpones do not add handlers.
            if (handleDeviceStatusChangeTimer == null)
            {
                handleDeviceStatusChangeTimer = new OneShotTimer();
                handleDeviceStatusChangeTimer.Elapsed += (sender, args) => HandleDeviceStatusChange();
            }
            // Monitor for device status changes and handle status messages as soon as 2 seconds elapsed after the last status change
            handleDeviceStatusChangeTimer.Start(PostponeHandleDeviceStatusChangeTimeSpan);
        }

        /// <summary>
        /// Gets the device status and updates the changed status.
        /// </summary>
        private DeviceStatus GetUpdatedDeviceStatus()
        {
            // Order matters. Statuses are compared with the old checksums before those are
            // overwritten. Swapping the two calls would mark every status as NoChange.
            var deviceStatus = serviceStatusProviderContainer.GetDeviceStatus();
            lock (CheckSums)
            {
                deviceStatus.UpdateChangedStatus(CheckSums);
                UpdateChecksums(deviceStatus);
            }
            return deviceStatus;
        }

        protected void InitMessageDescriptors(){
            MessageSerializer.RegisterMessages(DeviceStatusMessages.MessageDescriptors);
        }

        /// <summary>
        /// Updates the stored checksums from the given message.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="message">The message.</param>
        internal void UpdateChecksums(string command, string message)
        {
            // Messages of any other type, or without parameters, are ignored.
            var msgContainer = MessageSerializer.DeSerializeMessage(command, message) as Message<JsonObject>;
            if (msgContainer == null || msgContainer.Parameters == null)
            {
                return;
            }
            lock (CheckSums)
            {
                foreach (var pair in msgContainer.Parameters)
                {
                    // Parameters are keyed by service identifier. Entries whose value is not an
                    // object are skipped.
                    var deviceJson = msgContainer.Parameters.Object(pair.Key);
                    if (deviceJson != null)
                    {
                        //just add the checksums - they are updated in GetDeviceStatus().
                        CheckSums[pair.Key] = deviceJson["checksum"];
                    }
                }
            }
        }

        /// <summary>
        /// Updates the stored checksums from the given device status.
        /// </summary>
        /// <param name="deviceStatus">The device status.</param>
        internal void UpdateChecksums(DeviceStatus deviceStatus)
        {
            lock (CheckSums)
            {
                foreach (var pair in deviceStatus)
                {
                    // Dropping the checksum means the service is never marked NoChange next time,
                    // so its status is sent again.
                    if (pair.Value == null || pair.Value.CheckSum == null)
                    {
                        if (CheckSums.ContainsKey(pair.Key))
                            CheckSums.Remove(pair.Key);
                    }
                    else
                    {
                        CheckSums[pair.Key] = pair.Value.CheckSum;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer is the only resource released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && handleDeviceStatusChangeTimer != null)
            {
                handleDeviceStatusChangeTimer.Dispose();
                handleDeviceStatusChangeTimer = null;
           }
        }
    }
}
