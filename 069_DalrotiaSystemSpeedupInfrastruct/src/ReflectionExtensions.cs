/*
 * Reflection shorthands that return the first matching custom attribute, or null or default when
 * none exists, and that read property values without an index.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public static class ReflectionExtensions
    {
        public static T GetCustomAttribute<T>(this Type type)
        {
            // Inherited attributes count, and when several match, only the first one returned by
            // reflection is used.
            return (T)type.GetCustomAttributes(typeof(T), true).FirstOrDefault();
        }

        public static object GetCustomAttribute(this PropertyInfo pi, Type type, bool inherit)
        {
            return pi.GetCustomAttributes(type, inherit).FirstOrDefault();
        }

        public static T GetCustomAttribute<T>(this PropertyInfo pi, bool inherit = true)
        {
            return (T)pi.GetCustomAttribute(typeof(T), inherit);
        }

        public static object GetValue(this PropertyInfo pi, object obj)
        {
            return pi.GetValue(obj, null);
        }
    }
}
