/*
 * Data contract nested in AppDetailInformation as warning_info, carrying tooltip text and a style
 * string.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract]
    public class AppWarningInfo
    {
        [DataMember(Name = "tooltip_text")]
        public string TooltipText { get; set; }

        [DataMember(Name = "style")]
        public string Style { get; set; }
    }
}
