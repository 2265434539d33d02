/*
 * Defines the data contract shape of an uninstall feedback event: a root data object carrying an
 * id, a type, attributes with optional experiments and required parameters, and user and device
 * relationships. Name arguments set the wire names, such as reason_index for ReasonIndex, so
 * renaming a property leaves the serialized form unchanged.
 */
using System.Runtime.Serialization;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    [DataContract]
    public class FeedbackPayload
    {
        [DataContract]
        public class Data
        {
            /// <summary>
            /// IsRequired makes data contract deserialization fail when the member is absent; null
            /// values are still written during serialization.
            /// </summary>
            [DataMember(IsRequired = true, Name = "id")]
            public string Id { get; set; }
            [DataMember(IsRequired = true, Name = "attributes")]
            public Attributes Attributes { get; set; }
            [DataMember(IsRequired = true, Name = "relationships")]
            public Relationships Relationships { get; set; }
            /// <summary>
            /// Property initializers like this one fill in defaults only for objects built in code;
            /// DataContractSerializer does not run them when deserializing.
            /// </summary>
            [DataMember(IsRequired = true, Name = "type")]
            public string Type { get; set; } = "app-events";
        }

        [DataMember(IsRequired = true, Name = "data")]
        public Data Payload { get; set; }

        [DataContract]
        public class Attributes
        {
            /// <summary>
            /// The only member here without IsRequired, so a payload may leave out experiments
            /// entirely.
            /// </summary>
            [DataMember(Name = "experiments")]
            public AttributesExperiments[] Experiments { get; set; }
            [DataMember(IsRequired = true, Name = "parameters")]
            public AttributesParameters Parameters { get; set; }
            /// <summary>
            /// Together, the event_type, name and service defaults mark the event as uninstall
            /// feedback from the bootstrapper unless a caller overrides them.
            /// </summary>
            [DataMember(IsRequired = true, Name = "event_type")]
            public string Event_type { get; set; } = "UninstallFeedback";
            [DataMember(IsRequired = true, Name = "name")]
            public string Name { get; set; } = "Uninstall";
            [DataMember(IsRequired = true, Name = "service")]
            public string Service { get; set; } = "Bootstrapper";
        }

        [DataContract]
        public class AttributesExperiments
        {
            [DataMember(IsRequired = true, Name = "id")]
            public string Id { get; set; }
            [DataMember(IsRequired = true, Name = "group")]
            public string Group { get; set; }
        }

        [DataContract]
        public class AttributesParameters
        {
            [DataMember(IsRequired = true, Name = "text")]
            public string Text { get; set; }
            [DataMember(IsRequired = true, Name = "reason")]
            public string Reason { get; set; }
            /// <summary>
            /// Serialized as a number, unlike every other parameter, which are all strings.
            /// </summary>
            [DataMember(IsRequired = true, Name = "reason_index")]
            public int ReasonIndex { get; set; }
            [DataMember(IsRequired = true, Name = "version")]
            public string Version { get; set; }
            [DataMember(IsRequired = true, Name = "language")]
            public string Language { get; set; }
            [DataMember(IsRequired = true, Name = "download_source")]
            public string DownloadSource { get; set; }
            [DataMember(IsRequired = true, Name = "license")]
            public string License { get; set; }
            [DataMember(IsRequired = true, Name = "bundle_id")]
            public string BundleId { get; set; }
        }

        /// <summary>
        /// User and device links share one shape: a data object holding a type and an id.
        /// </summary>
        [DataContract]
        public class Relationships
        {
            [DataMember(IsRequired = true, Name = "user")]
            public RelationshipsData User { get; set; }
            [DataMember(IsRequired = true, Name = "device")]
            public RelationshipsData Device { get; set; }
        }

        [DataContract]
        public class RelationshipsData
        {
            [DataMember(IsRequired = true, Name = "data")]
            public RelationshipsDataInfo Data { get; set; }
        }

        [DataContract]
        public class RelationshipsDataInfo
        {
            [DataMember(IsRequired = true, Name = "type")]
            public string Type { get; set; }
            [DataMember(IsRequired = true, Name = "id")]
            public string Id { get; set; }
        }
    }
}
