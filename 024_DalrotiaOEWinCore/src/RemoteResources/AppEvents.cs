/*
 * Data contract for one app event. It holds the event type, name and service as strings, a list of
 * experiments (each an id and a group), and free-form parameters kept in a JsonObjectWrapper. Each
 * DataMember name maps a property to its snake-case JSON key, for example EventType to
 * "event_type".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dalrotia.Acp.Common;

namespace Dalrotia.OE.WinCore.RemoteResources
{
    [DataContract]
    public class AppEvents
    {
        [DataMember(Name = "event_type")]
        public string EventType { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "service")]
        public string Service { get; set; }

        [DataMember(Name = "experiments")]
        public List<Experiment> Experiments { get; set; }

        [DataMember(Name = "parameters")] 
        public JsonObjectWrapper Parameters { get; set; }

        [DataContract]
        public class Experiment
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "group")]
            public string Group { get; set; }
        }
    }
}
