/*
 * Data contract for one entry of AbTest's styles list: a name, a text, a nested AbAction, and a
 * free-form ServiceStack JsonObject of style values.
 */
using System.Runtime.Serialization;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract]
    public class AbStyle
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "action")]
        public AbAction Action { get; set; }

        [DataMember(Name = "style")]
        public JsonObject Styles { get; set; }
    }
}
