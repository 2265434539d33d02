/*
 * Data contract carrying an authentication result and a permanent connection URL; a response built
 * without a result starts as Untried, and the URL stays null until set.
 */
using System;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    [DataContract]
    public class RequestPermanentUrlResponse
    {
        #region constructors

        public RequestPermanentUrlResponse(AuthenticationResult result)
        {
            this.Result = result;
        }

        public RequestPermanentUrlResponse()
        {
            this.Result = AuthenticationResult.Untried;
        }

        #endregion

        #region properties

        [DataMember]
        public AuthenticationResult Result { get; set; }

        /// <summary>
        /// Serialized under the member name "pu", not the property name.
        /// </summary>
        [DataMember(Name = "pu")]
        public String PermanentConnectionUrl { get; set; }
        #endregion
    }
}
