/*
 * One JSON:API resource with id, type, typed attributes, meta and a map of named relationships.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.Acp.Messages.JsonApi {
    [DataContract]
    public class Resource<T> {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "attributes")]
        public T Attributes { get; set; }

        [DataMember(Name = "meta")]
        public Dalrotia.Acp.Common.JsonObjectWrapper Meta { get; set; }

        [DataMember(Name = "relationships")]
        public Dictionary<string, Relationships> Relationships { get; set; }

        /// <summary>
        /// A missing map, a null name or an unknown name each return a new wrapper with an empty
        /// Data list. A key that is present is returned as stored, even if its value is null.
        /// </summary>
        public Relationships GetRelationships(string resourceName) {
            Relationships emptyResult = new Relationships() { Data = new List<Relationship>() };
            if ((Relationships == null) || (resourceName == null)) {
                return emptyResult;
            }
            if (!Relationships.ContainsKey(resourceName)) {
                return emptyResult;
            }
            return Relationships[resourceName];
        }
    }
}
