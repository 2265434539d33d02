/*
 * Maps each device status message name to the payload type it carries. A status request carries a
 * loose JSON object, and its success reply carries a DeviceStatus.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    static internal class DeviceStatusMessages
    {
        public const string DEV_GETSTATUS = "DEV.GET_STATUS";
        public const string DEV_GETSTATUS_SUCCESS = "DEV.GET_STATUS.SUCCESS";

        private static List<MessageDescriptor> messageDescriptors;

        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // The list is built on the first read. Every later read returns that same
                // instance, so an edit made by any caller is seen by all.
                if (messageDescriptors == null)
                {
                    messageDescriptors = new List<MessageDescriptor>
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
