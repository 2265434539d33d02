/*
 * Pairs an OAuthToken with its expiration time. The constructor turns that time into a string
 * through DateUtils.ToString, so the serialized contract carries the date as text rather than as a
 * DateTime.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.OAuthTokenImport
{
    [DataContract]
    public class OAuthTokenContainer
    {
        public OAuthTokenContainer(OAuthToken token, DateTime expirationDate)
        {
            Token = token;
            ExpirationDate = DateUtils.ToString(expirationDate);
        }

        [DataMember]
        public OAuthToken Token { get; set; }

        [DataMember]
        public string ExpirationDate { get; set; }
    }
}
