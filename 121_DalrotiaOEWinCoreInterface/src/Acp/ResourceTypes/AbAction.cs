/*
 * Data contract holding the on_click string that AbStyle nests under its action key.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract]
    public class AbAction
    {
        [DataMember(Name = "on_click")]
        public string OnClick { get; set; }
    }
}
