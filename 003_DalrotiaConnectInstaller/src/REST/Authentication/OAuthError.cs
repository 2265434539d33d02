/*
 * Maps the error and error_description fields of a failed OAuth reply; EnsureSuccess reports only
 * Error.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class OAuthError
    {
        [DataMember(Name = "error")]
        public String Error { get; set; }

        [DataMember(Name = "error_description")]
        public String ErrorDescription { get; set; }
    }
}
