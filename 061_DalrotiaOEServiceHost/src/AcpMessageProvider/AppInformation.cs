using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost.AcpMessageProvider
{
    /// <summary>
    /// Represents minimum app information data for the launcher
    /// </summary>
    [DataContract]
    public class AppInformation
    {
        /// <summary>
        /// The display text of the button
        /// </summary>
        [DataMember(Name = "display_text")]
        public string DisplayText { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        [DataMember(Name = "icon")]
        public string Icon { get; set; }
        // state: ["active", "deploying", "inactive"]
        [DataMember(Name = "state")]
        public string State { get; set; }

        // the order of the emited serviceModels
        [DataMember(Name = "order")]
        public int Order { get; set; }
    }
}
