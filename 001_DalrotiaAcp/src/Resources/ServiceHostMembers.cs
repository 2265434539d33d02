// Members of this assembly's types that the service host (061) uses and the first commit lacks.
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi
{
    public abstract partial class Document
    {
        /// <summary>The JSON:API "included" resources, kept as raw JSON.</summary>
        [DataMember(Name = "included")]
        public Dalrotia.Acp.Common.JsonObjectWrapper Included { get; set; }
    }
}

namespace Dalrotia.Acp.Resources.ConnectClient
{
    /// <summary>The product a licence belongs to, as the launcher's expiring-licence resource shows it.</summary>
    public partial class LicenseInformation
    {
        [DataMember(Name = "service_id")]
        public string ServiceId { get; set; }

        [DataMember(Name = "service_name")]
        public string ServiceName { get; set; }

        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "bundle_id")]
        public string BundleId { get; set; }

        [DataMember(Name = "app_prototype")]
        public string AppPrototype { get; set; }
    }
}
