/*
 * Turns a query string into filter terms and keeps the resources whose attributes satisfy all of
 * them. AcpRequestParameterParser.Parse yields one AcpRequestParameter per '&'-separated term.
 * AcpFilterHelper reads each resource's id or a public property matched by name or DataMember
 * name, and AcpRequestParameter.Matches tests that text against the term. Values are compared as
 * text, or as numbers when an ordering operator meets two numbers.
 */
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
            NotEqual,
            GreaterThan,
            GreaterThanOrEqual,
            LessThan,
            LessThanOrEqual
        }

        public enum ParameterType
        {
            Equals,
            NotEquals
        }

        public string Property { get; set; }

        public string Value { get; set; }

        public OperatorType Operator { get; set; }

        /// <summary>
        /// Collapses the operators into two kinds: every operator other than Equal, orderings
        /// included, counts as NotEquals.
        /// </summary>
        public ParameterType Type
        {
            get { return Operator == OperatorType.Equal ? ParameterType.Equals : ParameterType.NotEquals; }
        }

        /// <summary>Equality ignores case; an ordering compares numbers when both sides are numbers, else the texts.</summary>
        public bool Matches(string value)
        {
            // Case is ignored, so "Free" equals "free". A null value never equals a Value from the
            // parser, which is at least the empty string.
            var equal = string.Equals(value, Value, StringComparison.OrdinalIgnoreCase);
            if (Operator == OperatorType.Equal || Operator == OperatorType.NotEqual)
            {
                return Operator == OperatorType.Equal ? equal : !equal;
            }

            double left, right;
            // Parsed with the invariant culture, so "2.5" is a number whatever the machine
            // settings. "10" against "9" compares 10 with 9 and is greater, whereas as text "10"
            // sorts before "9". When either side is not a number, the ordinal comparison is
            // case-sensitive.
            var order = double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out left)
                        && double.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out right)
                ? left.CompareTo(right)
                : string.CompareOrdinal(value, Value);
            switch (Operator)
            {
                // A missing value (null) fails every ordering, even though it would sort first
                // ordinally.
                case OperatorType.GreaterThan: return value != null && order > 0;
                case OperatorType.GreaterThanOrEqual: return value != null && order >= 0;
                case OperatorType.LessThan: return value != null && order < 0;
                default: return value != null && order <= 0;
            }
        }
    }

    public static class AcpRequestParameterParser
    {
        /// <summary>
        /// Splits a query on '&amp;' into terms "name op value" (op one of = != &gt; &gt;= &lt; &lt;=); a leading '?' is dropped, "filter[x]" names property x, and a
        /// term without an operator gets an empty value. Null or empty gives an empty list.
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
                // These defaults stand for a term without an operator: Equal to the empty string.
                var parameter = new AcpRequestParameter { Operator = AcpRequestParameter.OperatorType.Equal, Value = string.Empty };
                var property = term;
                // The first operator character decides; in "count>=5" that is '>' at index 5.
                var index = term.IndexOfAny(new[] { '!', '=', '>', '<' });
                if (index >= 0)
                {
                    // Whether an '=' follows, which turns '>' and '<' into their inclusive forms.
                    var twoChars = index + 1 < term.Length && term[index + 1] == '=';
                    switch (term[index])
                    {
                        case '!': parameter.Operator = AcpRequestParameter.OperatorType.NotEqual; break;
                        case '>': parameter.Operator = twoChars ? AcpRequestParameter.OperatorType.GreaterThanOrEqual : AcpRequestParameter.OperatorType.GreaterThan; break;
                        case '<': parameter.Operator = twoChars ? AcpRequestParameter.OperatorType.LessThanOrEqual : AcpRequestParameter.OperatorType.LessThan; break;
                    }

                    // Characters to skip past the operator: 1 for '=', 2 for "!=", ">=" and "<=",
                    // else 1. In "filter[type]!=free" the '!' is at 12, so the value starts at 14:
                    // "free".
                    var length = term[index] == '=' ? 1 : term[index] == '!' || twoChars ? 2 : 1;
                    property = term.Substring(0, index);
                    // Math.Min lets a term ending in its operator, such as "x>", yield an empty
                    // value instead of reading past the end. Only the value is unescaped, not the
                    // property name.
                    parameter.Value = Uri.UnescapeDataString(term.Substring(Math.Min(term.Length, index + length)));
                }

                if (property.StartsWith("filter[", StringComparison.OrdinalIgnoreCase) && property.EndsWith("]"))
                {
                    // Removes the 7 characters "filter[" and the closing bracket: "filter[type]"
                    // (12 long) gives Substring(7, 4), "type".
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
            // A null filter counts as no terms, and All over no terms is true, so every resource
            // is kept.
            var terms = filter?.ToList() ?? new List<AcpRequestParameter>();
            // Lazy: the terms are copied now, but data is read only when the result is enumerated.
            return data.Where(resource => terms.All(term => term.Matches(GetValue(resource, term.Property))));
        }

        private static string GetValue<T>(Resource<T> resource, string property)
        {
            // "id" in any case reads the resource id, never an attribute of that name.
            if (string.Equals(property, "id", StringComparison.OrdinalIgnoreCase))
            {
                return resource.Id;
            }

            if (resource.Attributes == null)
            {
                return null;
            }

            // The first public instance property whose name or DataMember name equals the filter
            // name, ignoring case, supplies the value.
            foreach (var member in resource.Attributes.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var dataMember = (DataMemberAttribute)Attribute.GetCustomAttribute(member, typeof(DataMemberAttribute));
                if (string.Equals(member.Name, property, StringComparison.OrdinalIgnoreCase) || string.Equals(dataMember?.Name, property, StringComparison.OrdinalIgnoreCase))
                {
                    // Formatted with the invariant culture, so numbers use '.' just as Matches
                    // parses them.
                    return Convert.ToString(member.GetValue(resource.Attributes, null), System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // An unknown name yields null, which satisfies NotEqual and fails every other
            // operator.
            return null;
        }
    }
}
