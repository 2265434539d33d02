/*
 * Defines the command strings for connection-level replies and builds a descriptor list for two of
 * them. CONN.FAILED has a constant but no descriptor here.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    internal class ConnectionMessages
    {
        public const string CONN_FAILED = "CONN.FAILED";
        public const string SERVER_INVALID_REQUEST = "SERVER.INVALID_REQUEST";
        public const string SERVER_INTERNAL_ERROR = "SERVER.INTERNAL_ERROR";

        private static List<MessageDescriptor> messageDescriptors;
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // The list is built on the first read, and later reads return the same instance,
                // so a change made by one caller is seen by all.
                if (messageDescriptors == null)
                    messageDescriptors = new List<MessageDescriptor>
                    {
                        new MessageDescriptor(SERVER_INVALID_REQUEST),
                        new MessageDescriptor(SERVER_INTERNAL_ERROR),
                    };

                return messageDescriptors;
            }
        }
    }
}
