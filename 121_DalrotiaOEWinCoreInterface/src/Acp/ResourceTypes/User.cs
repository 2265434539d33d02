/*
 * Data contract named users carrying a language string and a GDPR consent value, which is a string
 * rather than a bool.
 */
using System.Runtime.Serialization;
namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "users")]
    public class User
    {
        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "gdpr_consent")]
        public string GdprConsent { get; set; }
    }
}
