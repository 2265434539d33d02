/*
 * Carries the outcome of a permanent URL request as a data contract: an authentication result,
 * plus the URL serialized under the short name "pu".
 */
using System.Runtime.Serialization;

using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    [DataContract]
    public class RequestPermanentURLResponse
    {
        public RequestPermanentURLResponse(AuthenticationResult result)
        {
            Result = result;
        }

        /// <summary>
        /// Defaults Result to Failed, so a response built without an explicit result reads as a
        /// failure.
        /// </summary>
        public RequestPermanentURLResponse()
        {
            Result = AuthenticationResult.Failed;
        }

        [DataMember]
        public AuthenticationResult Result { get; set; }

        [DataMember(Name = "pu")]
        public string PermanentConnectionURL { get; set; }
    }
}
