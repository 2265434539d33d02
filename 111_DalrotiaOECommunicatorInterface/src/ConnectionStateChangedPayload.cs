/*
 * Data-contract payload carrying a ConnectionState, set once in the constructor and serialized
 * under the name connectionState.
 */
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    [DataContract]
    public class ConnectionStateChangedPayload
    {
        public ConnectionStateChangedPayload(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        [DataMember(Name = "connectionState")]
        public ConnectionState ConnectionState { get; private set; }
    }
}
