/*
 * Holds the settings for opening a dashboard as a serializable data contract, with every property
 * sent by name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Only members marked DataMember are serialized, so a new property without that attribute is
    /// silently left out.
    /// </summary>
    [DataContract]
    public class OpenDashboardParameters
    {
        [DataMember]
        public string Section { get; set; }

        [DataMember]
        public string Service { get; set; }
        /// <summary>
        /// None of these strings is validated here, so unset properties stay null and are
        /// serialized as null.
        /// </summary>
        [DataMember]
        public string Slider { get; set; }

        [DataMember]
        public string Lightbox { get; set; }

        // extra parameters
        [DataMember]
        public Dictionary<string, string> ExtraParams { get; set; }

        // whether to force browser instance
        [DataMember]
        public string Target { get; set; }

        // dashboard ui window/dialog identifier
        [DataMember]
        public string WindowId { get; set; }

        [DataMember]
        public string ProductAcronym { get; set; }

        // window position
        [DataMember]
        public string WindowPosition { get; set; }

        // source to be used in statistics
        [DataMember]
        public string Source { get; set; }
    }
}
