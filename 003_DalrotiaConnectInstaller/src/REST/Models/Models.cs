/*
 * Attribute classes for backend JSON:API resources. Their [DataMember] names are the snake_case
 * JSON keys that the data contract serializer strategy maps, so renaming a C# property does not
 * change the wire format. Device and User are the shapes that the device and user updaters send.
 */
using System.Runtime.Serialization;
using Dalrotia.Connect.Installer.Deployment;

namespace Dalrotia.Connect.Installer.REST.Models
{
    /// <summary>Attributes of a backend "apps" resource: a single app or a bundle of apps.</summary>
    [DataContract]
    public class App
    {
        [DataMember(Name = "prototype")]
        public string Prototype { get; set; }

        /// <summary>
        /// Enum-typed members are read by the strategy's enum path, which matches EnumMember values
        /// or identifiers case-insensitively and falls back to the zero value.
        /// </summary>
        [DataMember(Name = "type")]
        public AppType Type { get; set; }

        [DataMember(Name = "license_type")]
        public LicenseType LicenseType { get; set; }

        [DataMember(Name = "resource")]
        public AppResource Resource { get; set; }
    }

    [DataContract]
    public class AppResource
    {
        [DataMember(Name = "connect_display_name")]
        public string ConnectDisplayName { get; set; }
    }

    [DataContract]
    public class AppInstance
    {
        [DataMember(Name = "state")]
        public string State { get; set; }
    }

    /// <summary>
    /// The device updater fills only Name, Model and Others; the other attributes are serialized as
    /// null.
    /// </summary>
    [DataContract]
    public class Device
    {
        [DataMember(Name = "hardware_id")]
        public string HardwareId { get; set; }

        [DataMember(Name = "os")]
        public string OS { get; set; }

        [DataMember(Name = "brand")]
        public string Brand { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "model")]
        public string Model { get; set; }

        /// <summary>
        /// A nested object, sent as "others" containing "os_version".
        /// </summary>
        [DataMember(Name = "others")]
        public DeviceOthers Others { get; set; }
    }

    [DataContract]
    public class DeviceOthers
    {
        [DataMember(Name = "os_version")]
        public string OsVersion { get; set; }
    }

    [DataContract]
    public class User
    {
        /// <summary>
        /// The user updater sets this from the current UI culture.
        /// </summary>
        [DataMember(Name = "language")]
        public string Language { get; set; }
    }
}
