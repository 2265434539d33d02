/*
 * Serialized as type and parameter; the factory sets Content with the tab's configured action
 * parameter.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost
{
    [DataContract]
    public class UiTabAction
    {
        [DataMember(Name = "type")]
        public UiTabActionType ActionType { get; set; }

        [DataMember(Name = "parameter")]
        public string Parameter { get; set; }
    }
}
