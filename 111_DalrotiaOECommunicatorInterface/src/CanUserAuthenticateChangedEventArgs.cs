/*
 * Event data telling whether a user can authenticate; the flag is set once in the constructor and
 * exposed to data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.OE.Communicator.Interface
{
    [DataContract]
    public class CanUserAuthenticateChangedEventArgs : EventArgs
    {
        [DataMember]
        public bool CanAuthenticate { get; private set; }

        public CanUserAuthenticateChangedEventArgs(bool canAuthenticate)
        {
            CanAuthenticate = canAuthenticate;
        }
    }
}
