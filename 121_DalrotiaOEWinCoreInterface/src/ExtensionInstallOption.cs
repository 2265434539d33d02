/*
 * Pairs a browser with a URL for installing an extension, serialized under the keys browser and
 * url.
 */
using System.Runtime.Serialization;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ExtensionInstallOption
    {
        [DataMember(Name = "browser")]
        public Browser Browser { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }
    }
}
