/*
 * Data contract named ab-test that pairs a client string with a list of AbStyle entries; the list
 * is null on a new instance.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "ab-test")]
    public class AbTest
    {
        [DataMember(Name = "client")]
        public string Client { get; set; }

        [DataMember(Name = "styles")]
        public List<AbStyle> Styles { get; set; }
    }
}
