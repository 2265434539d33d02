using Dalrotia.OE.WinCore.Interface;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// Contains constant strings with the names of most messages to/from the Communicator.
    /// </summary>
    public class CommunicatorMessages
    {
        public const string SERVER_AUTH_NEEDED = "SERVER.AUTH_NEEDED";

        /// <summary>
        /// Built on first access and then shared; the check is not locked, so concurrent first
        /// reads may each build a list.
        /// </summary>
        private static List<MessageDescriptor> messageDescriptors;

        /// <summary>
        /// Gets the full list of message descriptors.
        /// </summary>
        public static List<MessageDescriptor> MessageDescriptors
        {
            // Callers get the same list instance and can change it for everyone.
            get
            {
                if( messageDescriptors == null )
                {
                    messageDescriptors = new List<MessageDescriptor>()
                    {
                        new MessageDescriptor( SERVER_AUTH_NEEDED, null )
                    };
                }

                return messageDescriptors;
            }
        }
    }
}
