/*
 * Data contract named counters whose only member is an increment string.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "counters")]
    public class Counter
    {
        [DataMember(Name = "increment")]
        public string Increment { get; set; }
    }
}
