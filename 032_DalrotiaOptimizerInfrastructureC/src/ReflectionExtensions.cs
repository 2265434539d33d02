/*
 * Reflection helpers that return the first matching custom attribute of a type or property, and
 * read a property value without index arguments.
 */
using System;
using System.Linq;

namespace Dalrotia.Optimizer.Infrastructure.Common
{
    public static class ReflectionExtensions
    {
        public static T GetCustomAttribute<T>( this System.Type type )
        {
            // Inherited attributes are included, and when nothing matches, FirstOrDefault yields
            // null before the cast.
            return (T)System.Linq.Enumerable.FirstOrDefault<System.Object>( type.GetCustomAttributes( typeof( T ), true ) );
        }

        public static Object GetCustomAttribute( this System.Reflection.PropertyInfo pi, System.Type type, Boolean inherit )
        {
            return pi.GetCustomAttributes( type, inherit ).FirstOrDefault();
        }
        public static T GetCustomAttribute<T>( this System.Reflection.PropertyInfo pi, Boolean inherit= true )
        {
            return (T)pi.GetCustomAttribute( typeof( T ), inherit );
        }
        public static object GetValue( this System.Reflection.PropertyInfo pi, object obj )
        {
            // Index arguments are passed as null, so this suits only non-indexed properties.
            return pi.GetValue( obj, null );
        }
    }
}
