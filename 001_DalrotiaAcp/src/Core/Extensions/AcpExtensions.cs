/*
 * Extension helpers for building ACP messages: they derive the JSON:API type name of a resource
 * type, classify HTTP status codes by numeric range, and add relationship entries to a resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The JSON:API type name of a resource type: its DataContract name when it has one, else the
        /// class name in camel case (BannerInformation gives "bannerInformation").
        /// </summary>
        public static string GetAcpTypeName(this Type type)
        {
            var contract = (DataContractAttribute)Attribute.GetCustomAttribute(type, typeof(DataContractAttribute));
            if (!string.IsNullOrEmpty(contract?.Name))
            {
                return contract.Name;
            }

            var name = type.Name;
            var tick = name.IndexOf('`');
            // Generic type names carry an arity suffix after a backtick, so List`1 becomes List
            // and then list.
            if (tick > 0) name = name.Substring(0, tick);
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        public static string GetAcpTypeName(this object value)
        {
            // A Type argument is named as itself rather than as System.Type, so typeof(Foo) and a
            // Foo instance give the same name. A null value throws.
            return (value as Type ?? value.GetType()).GetAcpTypeName();
        }
    }

    public static class HttpStatusCodeExtensions
    {
        /// <summary>2xx.</summary>
        public static bool IsSuccess(this HttpStatusCode statusCode)
        {
            // The cast to int lets codes that the enum does not define be ranged too; for example,
            // 299 counts as success and 300 does not.
            return (int)statusCode >= 200 && (int)statusCode < 300;
        }

        /// <summary>5xx.</summary>
        public static bool IsServerError(this HttpStatusCode statusCode)
        {
            return (int)statusCode >= 500 && (int)statusCode < 600;
        }
    }

    public static class ResourceExtensions
    {
        /// <summary>Adds a linked resource under the relationship name, creating the list when needed.</summary>
        public static void AddRelationship<T>(this Resource<T> resource, string name, Relationship relationship)
        {
            if (resource.Relationships == null)
            {
                resource.Relationships = new Dictionary<string, Relationships>();
            }

            Relationships relationships;
            // An entry that is present but null is replaced like a missing one, so repeated calls
            // with the same name add to a single list.
            if (!resource.Relationships.TryGetValue(name, out relationships) || relationships == null)
            {
                relationships = new Relationships { Data = new List<Relationship>() };
                resource.Relationships[name] = relationships;
            }

            // This covers an existing entry whose Data list was left null.
            if (relationships.Data == null) relationships.Data = new List<Relationship>();
            relationships.Data.Add(relationship);
        }
    }
}
