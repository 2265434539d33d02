/*
 * Carries the outcome of an authentication attempt, plus session, user, token, name and server URL
 * details, for data contract serialization.
 */
using Dalrotia.OE.WinCore.Interface;
using System.Runtime.Serialization;
using Dalrotia.OE.Communicator.Interface;

namespace Dalrotia.OE.Communicator
{
    [DataContract]
    public class AuthenticationResponse
    {
        public AuthenticationResponse(AuthenticationResult result)
        {
            Result = result;
        }

        /// <summary>
        /// Defaults to Error so a response built without an explicit result reads as failed until
        /// one is set.
        /// </summary>
        public AuthenticationResponse()
        {
            Result = AuthenticationResult.Error;
        }

        /// <summary>
        /// Serialized under its property name, unlike the other members.
        /// </summary>
        [DataMember]
        public AuthenticationResult Result { get; set; }

        /// <summary>
        /// These short names are the serialized keys, so renaming one changes the wire format.
        /// </summary>
        [DataMember(Name = "s")]
        public string SessionId { get; set; }

        [DataMember(Name = "u")]
        public string UserId { get; set; }

        [DataMember(Name = "t")]
        public string Token { get; set; }

        [DataMember(Name = "f")]
        public string FirstName { get; set; }

        [DataMember(Name = "l")]
        public string LastName { get; set; }

        [DataMember(Name = "pu")]
        public string PermanentConnectionURL { get; set; }

        [DataMember(Name = "pic")]
        public string AvatarImageUrl { get; set; }

        [DataMember(Name = "cu")]
        public string ConnectionsServerURL { get; set; }
    }
}
