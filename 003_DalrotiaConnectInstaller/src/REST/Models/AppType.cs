using System.Runtime.Serialization;

namespace Dalrotia.Connect.Installer.REST.Models
{
    /// <summary>
    /// The lowercase DataMember names are the strings matched against these values.
    /// </summary>
    [DataContract]
    public enum AppType
    {
        [DataMember(Name = "app")]
        App,
        [DataMember(Name = "bundle")]
        Bundle
    }
}
