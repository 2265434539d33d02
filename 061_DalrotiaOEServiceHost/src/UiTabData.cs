/*
 * Data contract for one tab's attributes, named tabs, with snake_case member names. display_style
 * stays null for unstyled tabs, and tag carries the TabType member name.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost
{
    [DataContract(Name = "tabs")]
    public class UiTabData
    {
        [DataMember(Name = "display_text")]
        public string DisplayText { get; set; }

        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "action")]
        public UiTabAction Action { get; set; }

        [DataMember(Name = "display_style")]
        public string DisplayStyle { get; set; }

        [DataMember(Name = "order")]
        public int Order { get; set; }

        [DataMember(Name = "user_sid")]
        public string UserSid { get; set; }

        [DataMember(Name = "tag")]
        public string Tag { get; set; }
    }
}
