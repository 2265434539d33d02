/*
 * Publishes the names of the messages this connector handles, plus a shared list that pairs each
 * name with its payload type. The status request carries no payload; the success reply carries a
 * Message of AvStatusData.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.AvConnector.Interface
{
    public static class AvConnectorMessages
    {
        public const string AvServiceGetstatus = "AV.SERVICE.GETSTATUS.GET";
        public const string AvServiceGetstatusSuccess = "AV.SERVICE.GETSTATUS.SUCCESS";

        /// <summary>
        /// Stays null until the first read of MessageDescriptors fills it; later reads get that
        /// same list object.
        /// </summary>
        private static List<MessageDescriptor> messageDescriptors;
        /// <summary>
        /// Returns the list of available message types for this connector.
        /// </summary>
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                return messageDescriptors ?? (messageDescriptors = new List<MessageDescriptor>
                {
                    new MessageDescriptor(AvServiceGetstatus, null),
                    new MessageDescriptor(AvServiceGetstatusSuccess, typeof(Message<AvStatusData>))
                });
            }
        }
    }
}
