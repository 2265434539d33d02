/*
 * Data contract carrying a service's name, display name and shadow-copy protection flag, each
 * field marked for serialization.
 */
namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    using System.Runtime.Serialization;

    // ------------------------------------------------------------------
    [DataContract]
    public class ServiceInfo
    {
        [DataMember]
        public string Name;

        [DataMember]
        public string DisplayName;

        [DataMember]
        public bool IsShadowCopyProtected;
    }
}
