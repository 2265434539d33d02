/*
 * Describes an app attribute record: its name, a prototype string, whether it is an app or a
 * bundle, its license kind, and a nested resource holding an icon, a display name and upgrade
 * text. The DataMember names set the serialized keys, so renaming a C# member leaves those keys
 * unchanged.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.AcpTypes
{
    [DataContract]
    public class AcpAppAttributeData
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "prototype")]
        public string Prototype { get; set; }

        [DataMember(Name = "type")]
        public AcpAppTypeEnum Type { get; set; }

        [DataMember(Name = "license_type")]
        public AcpLicenseTypeEnum LicenseType { get; set; }

        [DataMember(Name = "resource")]
        public AcpAppResource Resource { get; set; }

        [DataContract]
        public class AcpAppResource
        {
            [DataMember(Name = "icon")]
            public string Icon { get; set; }

            /// <summary>
            /// The C# name is Name, but the key is "oeName", which keeps it apart from the outer
            /// record's "name".
            /// </summary>
            [DataMember(Name = "oeName")]
            public string Name { get; set; }

            [DataMember(Name = "upgrade")]
            public string UpgradeText { get; set; }
        }

        [DataContract]
        public enum AcpAppTypeEnum
        {
            [EnumMember(Value = "app")]
            App = 0,

            [EnumMember(Value = "bundle")]
            Bundle = 1
        }

        [DataContract]
        public enum AcpLicenseTypeEnum
        {
            [EnumMember(Value = "free")]
            Free = 0,

            [EnumMember(Value = "paid")]
            Paid = 1,

            [EnumMember(Value = "eval")]
            Eval = 2
        }
    }
}
