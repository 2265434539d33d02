/*
 * Request payload for AUTH.LOGIN.GENERATE_ADLU, registered as
 * Message<AnonymousDashboardLoginUrlData> in AnonymousDashboardLoginUrlMessages. It carries the
 * same dashboard fields as ConnectWebParameters under lowercase or camel-case JSON keys, plus
 * device, partner and source strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class AnonymousDashboardLoginUrlData
    {
        [DataMember(Name = "deviceid")]
        public string DeviceId { get; set; }

        [DataMember(Name = "section")]
        public string Section { get; set; }

        [DataMember(Name = "service")]
        public string Service { get; set; }

        [DataMember(Name = "slider")]
        public string Slider { get; set; }

        [DataMember(Name = "lightbox")]
        public string Lightbox { get; set; }

        [DataMember(Name = "target")]
        public string Target { get; set; }

        [DataMember(Name = "extraParams")]
        public Dictionary<string, string> ExtraParameters { get; set; }

        [DataMember(Name = "windowid")]
        public string WindowId { get; set; }

        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }

        /// <summary>
        /// This key is snake case (product_acronym), unlike the camel-case keys around it, so the
        /// JSON name must match exactly.
        /// </summary>
        [DataMember(Name = "product_acronym")]
        public string ProductAcronym { get; set; }

        [DataMember(Name = "windowPosition")]
        public string WindowPosition { get; set; }
    }
}
