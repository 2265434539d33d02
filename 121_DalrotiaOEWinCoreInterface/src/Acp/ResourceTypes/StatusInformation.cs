/*
 * Data contract named device-states that holds a state with its display text, action and waiting
 * labels, a type, a Mixpanel action name and an untyped parameter. Parameter is object, so its
 * shape after deserialization depends on the serializer and the payload, and readers must check
 * its runtime type.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "device-states")]
    public class StatusInformation
    {
        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "display_text")]
        public string DisplayText { get; set; }

        [DataMember(Name = "action_label")]
        public string ActionLabel { get; set; }

        [DataMember(Name = "waiting_label")]
        public string WaitingLabel { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "mixpanel_action_name")]
        public string MixpanelActionName { get; set; }

        [DataMember(Name = "parameter")]
        public object Parameter { get; set; }
    }
}
