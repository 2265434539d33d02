/*
 * Base data contract for command parameters, written under camelCase member names. Every member is
 * marked required, so deserializing with the data contract serializer fails if any named member is
 * absent.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge
{
    [DataContract]
    public class CommandParams
    {
        /// <summary>
        /// Being an int, this member cannot be null and serializes as 0 unless it is set.
        /// </summary>
        [DataMember(Name = "productId", IsRequired = true)]
        public int ProductId { get; set; }

        [DataMember(Name = "productVersion", IsRequired = true)]
        public string ProductVersion { get; set; }

        [DataMember(Name = "productLanguage", IsRequired = true)]
        public string ProductLanguage { get; set; }

        [DataMember(Name = "licenseNumber", IsRequired = true)]
        public string LicenseNumber { get; set; }

        [DataMember(Name = "osVersion", IsRequired = true)]
        public string OsVersion { get; set; }

        [DataMember(Name = "source", IsRequired = true)]
        public string Source { get; set; }
    }
}
