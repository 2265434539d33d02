/*
 * Defines the command names for device-status messages and the descriptor list that pairs each
 * command with its payload type. The list is built on first access and the same instance is
 * returned afterwards.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    static class DeviceStatusMessages
    {
        /// <summary>
        /// The request carries a generic JSON object, and the success reply carries a DeviceStatus,
        /// as the descriptors below declare.
        /// </summary>
        public const string DEV_GETSTATUS = "DEV.GET_STATUS";
        public const string DEV_GETSTATUS_SUCCESS = "DEV.GET_STATUS.SUCCESS";

        private static List<MessageDescriptor> messageDescriptors;

        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                if (messageDescriptors == null)
                {
                    messageDescriptors = new List<MessageDescriptor>()
                    {
                        new MessageDescriptor(DEV_GETSTATUS, typeof(Message<JsonObject>)),
                        new MessageDescriptor(DEV_GETSTATUS_SUCCESS, typeof(Message<DeviceStatus>))
                    };
                }
                return messageDescriptors;
            }
        }
    }
}
