/*
 * Data contract named payment-urls holding a url plus operation, scope and target strings, none of
 * which is typed or checked here.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name ="payment-urls")]
    public class PaymentUrls
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "operation")]
        public string Operation { get; set; }

        [DataMember(Name = "scope")]
        public string Scope { get; set; }

        [DataMember(Name = "target")]
        public string Target { get; set; }
    }
}
