/*
 * Extends the base parameters with a download source, .NET versions, a WebView2 version and a
 * SHA-2 flag. All of these are required, so serialized data carries the six base members plus
 * these five.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.UpdateBridge
{
    [DataContract]
    public class SpotlightCommandParams : CommandParams
    {
        [DataMember(Name = "downloadSource", IsRequired = true)]
        public string DownloadSource { get; set; }

        [DataMember(Name = "dotNetInstalledVersion", IsRequired = true)]
        public string DotNetInstalledVersion { get; set; }

        [DataMember(Name = "dotNetCurrentVersion", IsRequired = true)]
        public string DotNetCurrentVersion { get; set; }

        [DataMember(Name = "webView2Version", IsRequired = true)]
        public string WebView2Version { get; set; }

        /// <summary>
        /// A bool, so an unset flag serializes as false rather than being left out.
        /// </summary>
        [DataMember(Name = "isSha2Supported", IsRequired = true)]
        public bool IsSha2Supported { get; set; }
    }
}
