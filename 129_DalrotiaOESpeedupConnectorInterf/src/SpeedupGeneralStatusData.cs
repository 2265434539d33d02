/*
 * Holds a version string that data contract serialization reads and writes under the member name
 * "version".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.SpeedupConnector.Interface
{
    [DataContract]
    public class SpeedupGeneralStatusData
    {
        /// <summary>
        /// Data contract deserialization skips constructors, so the property setter still fills
        /// Version.
        /// </summary>
        public SpeedupGeneralStatusData(string version)
        {
            Version = version;
        }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
