/*
 * Defines the message names for device id type exchanges, plus a descriptor for the get message.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public static class DeviceIDTypeMessages
    {
        public const string GetDeviceIDType = "SYSTRAY.GET_DEVICEID_TYPE";
        public const string RequestDeviceIDType = "SYSTRAY.REQUEST_DEVICEID_TYPE";

        public static MessageDescriptor GetDeviceIdTypeMessageDescriptor
        {
            get
            {
                // A new descriptor is built on every read.
                return new MessageDescriptor(GetDeviceIDType, typeof(Message<DeviceIDTypeMessage>));
            }
        }
    }
}
