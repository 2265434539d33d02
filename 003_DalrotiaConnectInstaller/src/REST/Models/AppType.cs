using System.Runtime.Serialization;

namespace Dalrotia.Connect.Installer.REST.Models
{
    /// <summary>
    /// The lowercase EnumMember values are the strings matched against these values.
    /// </summary>
    [DataContract]
    public enum AppType
    {
        [EnumMember(Value = "app")]
        App,
        [EnumMember(Value = "bundle")]
        Bundle
    }
}
