/*
 * Switch runs a handler on a value parsed into enum type T. It first checks its arguments through
 * switchEntryCheck, then parses switchValue.ToString() and calls func only when parsing succeeds.
 */
using System;

namespace Dalrotia.Optimizer.Infrastructure.Common
{
    public static class CommonExtensions
    {
        public static void Switch<T>( this Object switchValue, Action<T> func )
            where T : struct
        {
            switchEntryCheck( switchValue, func );

            T value = default( T );

            // "Red" with a member Red calls func once, an unknown name skips func without error,
            // and a numeric string such as "5" still parses.
            if ( Enum.TryParse<T>( switchValue.ToString(), out value ) )
                func( value );
        }

        private static void switchEntryCheck<T>( Object switchValue, Action<T> func )
            where T : struct
        {
            if ( switchValue == null )
            {
                throw new ArgumentNullException( String.Join( "\n", "Der Wert für die switch value", "darf nicht null sein." ) );
            }

            if ( func == null )
            {
                throw new ArgumentNullException( String.Join( "\n", "Don't know, what to do with this switch w/o a handling function." ) );
            }

            // The struct constraint alone admits any value type, so a non-enum T is rejected here
            // at run time.
            if ( !( typeof( Enum ).IsAssignableFrom( typeof ( T )  ) ) )
            {
                throw new ArgumentException( String.Join( "\n", "The generic type value must be an enum type.", "Not a ", typeof( T ).FullName ) );
            }
        }
    }
}
