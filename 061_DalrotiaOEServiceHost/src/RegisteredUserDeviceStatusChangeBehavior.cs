/*
 * Delivers a DeviceStatus through the message broker as DEV.GET_STATUS.SUCCESS. It sends a
 * response when a request message ID is given, and otherwise a notification, but only if some
 * service changed. The boolean result reports whether a dispatch call was made and returned
 * without throwing. DeviceStatusHandler uses it to decide whether to record the sent checksums.
 */
using System;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class RegisteredUserDeviceStatusChangeBehavior : IDeviceStatusChangeBehavior
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IMessageBroker messageBroker;

        public RegisteredUserDeviceStatusChangeBehavior(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        public bool HandleDeviceStatusChange(string? messageId, DeviceStatus deviceStatus, Session? session)
        {
            if (messageId != null)
            {
                // Responses skip the HasChanged check, so a request is answered even when no
                // service changed.
                return DispatchResponse(messageId, deviceStatus, session);
            }

            return DispatchNotification(deviceStatus, session);
        }

        private bool DispatchNotification(DeviceStatus deviceStatus, Session? session)
        {
            if (!deviceStatus.HasChanged())
            {
                return false;
            }

            var notification = Message.CreateNotification("DEV.GET_STATUS.SUCCESS", deviceStatus);
            try
            {
                messageBroker.DispatchNotificationAsync(notification, session);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool DispatchResponse(string messageId, DeviceStatus deviceStatus, Session? session)
        {
            var response = Message.CreateResponse(messageId, "DEV.GET_STATUS.SUCCESS", deviceStatus);
            try
            {
                messageBroker.DispatchResponseAsync(response, session);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
