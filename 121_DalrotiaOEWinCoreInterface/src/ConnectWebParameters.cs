using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Dashboard deeplink parameters; without DataMember names, the keys are the property names
    /// themselves.
    /// </summary>
    [DataContract]
    public class ConnectWebParameters
    {
        /// <summary>
        /// This identifies the screen of the dashboard that should be opened.
        /// </summary>
        [DataMember]
        public string Section { get; set; }

        /// <summary>
        /// This sets a focus to a specific service on the dashboard.
        /// </summary>
        [DataMember]
        public string Service { get; set; }

        /// <summary>
        /// Deprecated.
        /// </summary>
        [DataMember]
        public string Slider { get; set; }

        /// <summary>
        /// This opens a lightbox for a specific section of the dashboard.
        /// </summary>
        [DataMember]
        public string Lightbox { get; set; }

        /// <summary>
        /// To be added to URL as GET params
        /// </summary>
        [DataMember]
        public Dictionary<string, string> ExtraParams { get; set; }

        /// <summary>
        /// Target specifier to be used in the deeplink URL
        /// </summary>
        [DataMember]
        public string Target { get; set; }

        /// <summary>
        /// The window to open this message in
        /// </summary>
        [DataMember]
        public string WindowId { get; set; }

        /// <summary>
        /// The acronym of the product (may be required by dashboard reg/login page)
        /// </summary>
        [DataMember]
        public string ProductAcronym { get; set; }

        /// <summary>
        /// The position of the requestor window (works if target is register or login).
        /// The values can be: top_right, center, bottom_left, etc.
        /// </summary>
        [DataMember]
        public string WindowPosition { get; set; }

        /// <summary>
        /// [OFF-98] Specific logic on Web Dashboard side for different products (Optimizer, AE, etc)
        /// </summary>
        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// [OFF-630] Flag if this is an upgrade process, will cause the URL to be opened with &checkpci=true
        /// </summary>
        [DataMember]
        public string Upgrade { get; set; }

        /// <summary>
        /// Arbitary parameters that cannot directly be added to the URL using [ExtraParams]
        /// </summary>
        [DataMember]
        public Dictionary<string, string> XaParams { get; set; }
    }

    /// <summary>
    /// Result of a dashboard URL request, giving the URL and where to open it.
    /// </summary>
    [DataContract]
    public class OpenDashboardResult
    {
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string Target { get; set; }
        [DataMember]
        public string WindowId { get; set; }
        [DataMember]
        public string WindowPosition { get; set; }
    }
}
