using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using RestSharp;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declaring this attribute type here lets the language's module initializer feature work on a
    /// framework library that does not define it, so Register runs once when the module loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Dalrotia.Connect.Installer.REST
{
    /// <summary>
    /// Makes RestSharp's SimpleJson use the [DataMember] names of [DataContract] classes and the
    /// [EnumMember] values of their enums (the code's JSON names, e.g. "grant_type", "did", "oauth",
    /// "paid"); RestSharp 106 ships SimpleJson without its data contract strategy. Set for the whole
    /// program when the assembly loads.
    /// </summary>
    internal class DataContractJsonSerializerStrategy : PocoJsonSerializerStrategy
    {
        /// <summary>
        /// Replaces the process-wide SimpleJson strategy, which affects every RestSharp call in
        /// this program.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => SimpleJson.CurrentJsonSerializerStrategy = new DataContractJsonSerializerStrategy();

        /// <summary>
        /// Only public instance properties with [DataMember] take part; the JSON name is the
        /// DataMember Name, or the property name when none is given. Properties without the
        /// attribute are neither written nor read.
        /// </summary>
        private static IEnumerable<(PropertyInfo Property, string Name)> Members(Type type) =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Select(p => (p, p.GetCustomAttribute<DataMemberAttribute>()))
                .Where(m => m.Item2 != null)
                .Select(m => (m.Item1, m.Item2.Name ?? m.Item1.Name));

        /// <summary>
        /// Uses the [EnumMember] Value of the matching field, else the identifier; a value with no
        /// named field falls back to its number as text.
        /// </summary>
        private static string EnumName(Type type, object value) =>
            type.GetField(value.ToString())?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? value.ToString();

        /// <summary>
        /// Only types carrying [DataContract] are handled here; everything else, including enums
        /// without that attribute, goes to the base POCO strategy.
        /// </summary>
        public override bool TrySerializeNonPrimitiveObject(object input, out object output)
        {
            var type = input.GetType();
            if (type.GetCustomAttribute<DataContractAttribute>() == null)
                return base.TrySerializeNonPrimitiveObject(input, out output);

            if (type.IsEnum)
            {
                output = EnumName(type, input);
                return true;
            }

            var json = new JsonObject();
            foreach (var (property, name) in Members(type))
                json[name] = property.GetValue(input);
            output = json;
            return true;
        }

        /// <summary>
        /// Reverse of TrySerializeNonPrimitiveObject: null values and types without [DataContract]
        /// go to the base strategy.
        /// </summary>
        public override object DeserializeObject(object value, Type type)
        {
            if (value == null || type.GetCustomAttribute<DataContractAttribute>() == null)
                return base.DeserializeObject(value, type);

            // Matches case-insensitively against both the EnumMember value and the identifier; an
            // unknown string returns the enum's zero value, not an error.
            if (type.IsEnum)
                return Enum.GetValues(type).Cast<object>().FirstOrDefault(v =>
                    string.Equals(EnumName(type, v), value.ToString(), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(v.ToString(), value.ToString(), StringComparison.OrdinalIgnoreCase)) ?? Activator.CreateInstance(type);

            // A [DataContract] class that did not arrive as a JSON object is left to the base
            // strategy.
            if (!(value is IDictionary<string, object> json))
                return base.DeserializeObject(value, type);

            // Needs a parameterless constructor; JSON keys that are absent leave the property at
            // its constructor default.
            var result = Activator.CreateInstance(type);
            foreach (var (property, name) in Members(type))
            {
                // Each value is converted recursively by the property's type, so nested
                // [DataContract] classes and enums get the same name mapping; read-only properties
                // are skipped.
                if (property.CanWrite && json.TryGetValue(name, out var memberValue))
                    property.SetValue(result, DeserializeObject(memberValue, property.PropertyType));
            }
            return result;
        }
    }
}
