namespace Dalrotia.OE.ServiceHost
{
    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// The DeviceIdType message handler.
    /// </summary>
    public class DeviceIdTypeHandler : IMessageHandler
    {
        /// <summary>
        /// The communicator.
        /// </summary>
        private readonly ICommunicator communicator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIdTypeHandler"/> class. 
        /// </summary>
        /// <param name="communicator">
        /// The communicator.
        /// </param>
        public DeviceIdTypeHandler(ICommunicator communicator)
        {
            this.communicator = communicator;
            this.communicator.RegisterMessageHandler(this, "SYSTRAY.REQUEST_DEVICEID_TYPE", null);
        }

        /// <summary>The handle message.</summary>
        /// <param name="command">The command.</param>
        /// <param name="message">The message.</param>
        /// <param name="messageAcl">The message acl.</param>
        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            switch (command)
            {
                case "SYSTRAY.REQUEST_DEVICEID_TYPE":
                    this.DispatchGetDeviceIDTypeMessage();
                    break;
            }
        }

        /// <summary>
        /// Dispatches the DeviceIDType message
        /// </summary>
        private void DispatchGetDeviceIDTypeMessage()
        {
            if (this.communicator == null)
            {
                return;
            }

            var deviceIDTypeMessage = new DeviceIDTypeMessage(DeviceInformation.Instance.UseHardwareDeviceId);
            var message = new Message<DeviceIDTypeMessage>(new Message.MessageCommand("SYSTRAY.GET_DEVICEID_TYPE"), deviceIDTypeMessage);
            communicator.DispatchMessage("SYSTRAY.GET_DEVICEID_TYPE", MessageSerializer.SerializeMessage(message), null);
        }
    }
}
