/*
 * Receives the device id from the "did" claim of a token payload.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System.Runtime.Serialization;

    [DataContract]
    public class JwtPayloadData
    {
        [DataMember(Name = "did")]
        public string DeviceId { get; set; }
    }
}
