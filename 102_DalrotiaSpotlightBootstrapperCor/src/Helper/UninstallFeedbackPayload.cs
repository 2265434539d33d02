/*
 * Data contract for the uninstall feedback event body: a single "data" object holding id, type,
 * attributes and user/device relationships. Nested classes form the structure, and their
 * DataMember names fix the serialized keys, so renaming a property alone does not change the
 * output.
 */
using System.Runtime.Serialization;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [DataContract]
    public class UninstallFeedbackPayload
    {
        /// <summary>
        /// This is the only top-level key, and the builder always fills it.
        /// </summary>
        [DataMember(Name = "data", IsRequired = true)]
        public Data Payload { get; set; }

        [DataContract]
        public class Data
        {
            [DataMember(Name = "id", IsRequired = true)]
            public string Id { get; set; }

            [DataMember(Name = "attributes", IsRequired = true)]
            public Attributes Attributes { get; set; }

            [DataMember(Name = "relationships", IsRequired = true)]
            public Relationships Relationships { get; set; }

            /// <summary>
            /// Defaults to "app-events". The builder never sets it, so this initializer decides the
            /// type that is sent.
            /// </summary>
            [DataMember(Name = "type", IsRequired = true)]
            public string Type { get; set; } = "app-events";
        }

        [DataContract]
        public class Attributes
        {
            /// <summary>
            /// This default, along with name and service below, is sent as it stands, because the
            /// builder fills only Parameters and Experiments.
            /// </summary>
            [DataMember(Name = "event_type", IsRequired = true)]
            public string Event_type { get; set; } = "UninstallFeedback";

            [DataMember(Name = "name", IsRequired = true)]
            public string Name { get; set; } = "Uninstall";

            [DataMember(Name = "service", IsRequired = true)]
            public string Service { get; set; } = "Bootstrapper";

            /// <summary>
            /// This is the only member in this class without IsRequired. The builder leaves it null
            /// unless the experiment id and group are both non-empty.
            /// </summary>
            [DataMember(Name = "experiments")]
            public AttributesExperiments[] Experiments { get; set; }

            [DataMember(Name = "parameters", IsRequired = true)]
            public AttributesParameters Parameters { get; set; }
        }

        [DataContract]
        public class AttributesExperiments
        {
            [DataMember(Name = "id", IsRequired = true)]
            public string Id { get; set; }

            [DataMember(Name = "group", IsRequired = true)]
            public string Group { get; set; }
        }

        [DataContract]
        public class AttributesParameters
        {
            /// <summary>
            /// Text holds the comments passed to BuildPayload. The other strings come from
            /// providers and from the stored backend data.
            /// </summary>
            [DataMember(Name = "text", IsRequired = true)]
            public string Text { get; set; }

            [DataMember(Name = "version", IsRequired = true)]
            public string Version { get; set; }

            [DataMember(Name = "language", IsRequired = true)]
            public string Language { get; set; }

            [DataMember(Name = "download_source", IsRequired = true)]
            public string DownloadSource { get; set; }

            [DataMember(Name = "license", IsRequired = true)]
            public string License { get; set; }

            [DataMember(Name = "bundle_id", IsRequired = true)]
            public string BundleId { get; set; }
        }

        [DataContract]
        public class Relationships
        {
            /// <summary>
            /// User and Device share one shape, {"data": {"type", "id"}}. The builder sets type to
            /// "users" or "devices".
            /// </summary>
            [DataMember(Name = "user", IsRequired = true)]
            public RelationshipsData User { get; set; }

            [DataMember(Name = "device", IsRequired = true)]
            public RelationshipsData Device { get; set; }
        }

        [DataContract]
        public class RelationshipsData
        {
            [DataMember(Name = "data", IsRequired = true)]
            public RelationshipsDataInfo Data { get; set; }
        }

        [DataContract]
        public class RelationshipsDataInfo
        {
            /// <summary>
            /// Type names the kind of related record, and Id carries the matching value from the
            /// backend data.
            /// </summary>
            [DataMember(Name = "type", IsRequired = true)]
            public string Type { get; set; }

            [DataMember(Name = "id", IsRequired = true)]
            public string Id { get; set; }
        }
    }
}
