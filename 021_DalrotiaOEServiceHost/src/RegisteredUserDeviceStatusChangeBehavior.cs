/*
 * Reports a changed device status to the server as an authenticated DEV.GET_STATUS.SUCCESS
 * response.
 */
using System;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class RegisteredUserDeviceStatusChangeBehavior : IDeviceStatusChangeBehavior
    {
        private readonly ICommunicator communicator;

        public RegisteredUserDeviceStatusChangeBehavior(ICommunicator communicator)
        {
            this.communicator = communicator;
        }

        public bool HandleDeviceStatusChange(DeviceStatus deviceStatus)
        {
            var message = Message.CreateResponse("DEV.GET_STATUS.SUCCESS", deviceStatus);

            // Any send failure is caught and returned as false. True means
            // SendMessageWithAuthentication returned without throwing.
            try
            {
                communicator.SendMessageWithAuthentication(message);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
