/*
 * Adds extension methods: an enum switch that parses any value's string form into enum T and
 * passes the result to a callback, plus reflection helpers that read the first matching custom
 * attribute and a property's value. Switch checks its arguments first and calls the callback only
 * if parsing succeeds, so a value that doesn't parse is ignored without error.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Dalrotia.GameBooster.Infrastructure.Common
{
    public static class CommonExtensions
    {
        public static void Switch<T>(this object switchValue, Action<T> func) where T : struct
        {
            switchEntryCheck(switchValue, func);

            var castValue = default(T);
            // Enum.TryParse accepts a member name or a numeric string, and a numeric string parses
            // even when no member has that value.
            if (Enum.TryParse(switchValue.ToString(), out castValue))
            {
                func(castValue);
            }
        }

        private static void switchEntryCheck<T>(object switchValue, Action<T> func) where T : struct
        {
            if (switchValue == null)
            {
                throw new ArgumentNullException(String.Join("\n", "Der Wert für die switch value", "darf nicht null sein."));
            }
            if (func == null)
            {
                throw new ArgumentNullException(String.Join("\n", "Don't know, what to do with this switch w/o a handling function."));
            }

            // The struct constraint still admits non-enum types such as int, so this runtime check
            // rejects them before any parsing.
            if (!typeof(Enum).IsAssignableFrom(typeof(T)))
            {
                throw new ArgumentException(String.Join("\n", 
                    "The generic type value must be an enum type."
                    , "Not a "
                    , typeof(T).FullName));
            }
        }
    }

    public static class ReflectionExtensions
    {
        public static T GetCustomAttribute<T>(this Type type)
        {
            // Gives null or default(T) when no attribute matches; passing true lets attributes
            // inherited from base types count.
            return (T)type.GetCustomAttributes(typeof(T), true).FirstOrDefault();
        }

        public static object GetCustomAttribute(this PropertyInfo pi, Type type, bool inherit)
        {
            return pi.GetCustomAttributes(type, inherit).FirstOrDefault();
        }

        public static T GetCustomAttribute<T>(this PropertyInfo pi, bool inherit = true)
        {
            // The object result is cast to T, so a null result becomes null for reference types.
            return (T) GetCustomAttribute(pi, typeof (T), inherit);
        }

        public static object GetValue(this PropertyInfo pi, object obj)
        {
            return pi.GetValue(obj, null);
        }
    }
}
