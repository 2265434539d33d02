using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp
{
    /// <summary>One term of a request filter, e.g. "filter[type]!=free" or "usersid=S-1".</summary>
    public class AcpRequestParameter
    {
        public enum OperatorType
        {
            Equal,
            NotEqual
        }

        public enum ParameterType
        {
            Equals,
            NotEquals
        }

        public string Property { get; set; }

        public string Value { get; set; }

        public OperatorType Operator { get; set; }

        public ParameterType Type
        {
            get { return Operator == OperatorType.Equal ? ParameterType.Equals : ParameterType.NotEquals; }
        }

        public bool Matches(string value)
        {
            var equal = string.Equals(value, Value, StringComparison.OrdinalIgnoreCase);
            return Operator == OperatorType.Equal ? equal : !equal;
        }
    }

    public static class AcpRequestParameterParser
    {
        /// <summary>
        /// Splits a query on '&amp;'; a leading '?' is dropped, "filter[x]" names property x, and a
        /// term without '=' gets an empty value. Null or empty gives an empty list.
        /// </summary>
        public static List<AcpRequestParameter> Parse(string filter)
        {
            var result = new List<AcpRequestParameter>();
            if (string.IsNullOrEmpty(filter))
            {
                return result;
            }

            foreach (var term in filter.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parameter = new AcpRequestParameter { Operator = AcpRequestParameter.OperatorType.Equal, Value = string.Empty };
                var notEqual = term.IndexOf("!=", StringComparison.Ordinal);
                var equal = term.IndexOf('=');
                var property = term;
                if (notEqual >= 0 && notEqual < equal)
                {
                    parameter.Operator = AcpRequestParameter.OperatorType.NotEqual;
                    property = term.Substring(0, notEqual);
                    parameter.Value = Uri.UnescapeDataString(term.Substring(notEqual + 2));
                }
                else if (equal >= 0)
                {
                    property = term.Substring(0, equal);
                    parameter.Value = Uri.UnescapeDataString(term.Substring(equal + 1));
                }

                if (property.StartsWith("filter[", StringComparison.OrdinalIgnoreCase) && property.EndsWith("]"))
                {
                    property = property.Substring(7, property.Length - 8);
                }

                parameter.Property = property;
                result.Add(parameter);
            }

            return result;
        }
    }

    public static class AcpFilterHelper
    {
        /// <summary>
        /// Keeps the resources that satisfy every filter term; "id" compares the resource id, other
        /// names compare the attribute of that JSON or property name.
        /// </summary>
        public static IEnumerable<Resource<T>> ApplyAcpRequestFilter<T>(IEnumerable<Resource<T>> data, IEnumerable<AcpRequestParameter> filter)
        {
            var terms = filter?.ToList() ?? new List<AcpRequestParameter>();
            return data.Where(resource => terms.All(term => term.Matches(GetValue(resource, term.Property))));
        }

        private static string GetValue<T>(Resource<T> resource, string property)
        {
            if (string.Equals(property, "id", StringComparison.OrdinalIgnoreCase))
            {
                return resource.Id;
            }

            if (resource.Attributes == null)
            {
                return null;
            }

            foreach (var member in resource.Attributes.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var dataMember = (DataMemberAttribute)Attribute.GetCustomAttribute(member, typeof(DataMemberAttribute));
                if (string.Equals(member.Name, property, StringComparison.OrdinalIgnoreCase) || string.Equals(dataMember?.Name, property, StringComparison.OrdinalIgnoreCase))
                {
                    return Convert.ToString(member.GetValue(resource.Attributes, null), System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return null;
        }
    }
}
