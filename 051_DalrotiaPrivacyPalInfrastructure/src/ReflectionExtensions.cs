using System;
using System.Linq;
using System.Reflection;

namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public static class ReflectionExtensions {
        public static T GetCustomAttribute<T>(this Type type) {
            // Returns null when no attribute of T is present; if T is a value type, that unboxing
            // throws instead.
            return (T)type.GetCustomAttributes(typeof(T), true).FirstOrDefault();
        }

        /// <summary>
        /// Returns only the first matching attribute, or null when none is found.
        /// </summary>
        public static object GetCustomAttribute(this PropertyInfo pi, Type type, bool inherit) {
            return pi.GetCustomAttributes(type, inherit)
                .FirstOrDefault();
        }

        /// <summary>
        /// Uses the deafult "inherit" setting of true, which means, that attributes, which are
        /// defined in types, from which this property info instance originates, should be
        /// returned as well.
        /// 
        /// If this is not was you want to have, when using this method, then use the overload with 
        /// the inherit parameter ists true or false.
        /// </summary>
        public static T GetCustomAttribute<T>(this PropertyInfo pi, bool inherit = true) {
            // The cast throws when the attribute found cannot be cast to T.
            return (T)pi.GetCustomAttribute(typeof(T), inherit);
        }

        public static object GetValue(this PropertyInfo pi, object obj) {
            // Passes no index arguments, so this serves only non-indexed properties.
            return pi.GetValue(obj, null);
        }
    }
}
