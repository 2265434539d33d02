using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.ServiceModel.Channels;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Exported through MEF so a host can pick up this serializer by its interface.
    /// </summary>
    [Export(typeof(IWcfAuthTokenMessageHeaderSerializer))]
    public class WcfAuthTokenMessageHeaderSerializer : IWcfAuthTokenMessageHeaderSerializer
    {
        /// <summary>
        /// Writes an auth token into message headers.
        /// <exception cref="ArgumentNullException">Thrown when token or messageHeaders are null</exception>
        /// </summary>
        /// <param name="token">The token with the process and the processs handle</param>
        /// <param name="messageHeaders">The message headers where to write the token</param>
        public void WriteTokenIntoMessageHeaders(WcfAuthToken token, MessageHeaders messageHeaders)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            if (messageHeaders == null)
            {
                throw new ArgumentNullException("messageHeaders");
            }

            // Both headers share one namespace; GetTokenFromMessageHeaders looks them up by these
            // exact names, so the two methods must change together.
            messageHeaders.Add(MessageHeader.CreateHeader("ProcessId", "Dalrotia.OE.WinCore.WcfAuth", token.ProcessId));
            messageHeaders.Add(MessageHeader.CreateHeader("Handle", "Dalrotia.OE.WinCore.WcfAuth", token.HandlePtr));
        }

        /// <summary>
        /// Gets the token from message headers.
        /// </summary>
        /// <param name="messageHeaders">The message headers to extract the token from.</param>
        /// <returns>Null if not corresponding headers have been found, a token otherwise.</returns>
        public WcfAuthToken GetTokenFromMessageHeaders(MessageHeaders messageHeaders)
        {
            if (messageHeaders == null)
            {
                throw new ArgumentNullException("messageHeaders");
            }

            var processIdHeaderIndex = messageHeaders.FindHeader("ProcessId", "Dalrotia.OE.WinCore.WcfAuth");
            var handleHeaderIndex = messageHeaders.FindHeader("Handle", "Dalrotia.OE.WinCore.WcfAuth");

            // Both headers must be present; a message carrying only one of them yields no token.
            if (processIdHeaderIndex == -1 || handleHeaderIndex == -1)
            {
                // not all necessary headers are available.
                return null;
            }

            try
            {
                // Header values are read back as int and IntPtr, the types written by
                // WriteTokenIntoMessageHeaders.
                var token = WcfAuthToken.GetToken(
                    messageHeaders.GetHeader<int>(processIdHeaderIndex),
                    messageHeaders.GetHeader<IntPtr>(handleHeaderIndex));

                return token;
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                // A header whose content cannot be deserialized counts the same as a missing
                // header and yields null.
                return null;
            }
        }
    } // WcfAuthTokenMessageHeaderSerializer
}
