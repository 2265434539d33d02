/*
 * Provides an enum-dispatch extension that checks its arguments, turns the value into text and
 * parses it as a member of enum T. The handler runs only when that parse succeeds.
 */
using System;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public static class CommonExtensions
    {
        public static void Switch<T>(this object switchValue, Action<T> func)
            where T : struct
        {
            switchEntryCheck<T>(switchValue, func);

            T tt = new T();
            // TryParse is case sensitive and also accepts numeric text, so "1" yields the value 1
            // even when no member has that number. Text that matches no member does nothing.
            if (Enum.TryParse<T>(switchValue.ToString(), out tt))
            {
                func(tt);
            }
        }

        private static void switchEntryCheck<T>(object switchValue, Action<T> func)
            where T : struct
        {
            if (switchValue == null)
            {
                throw new ArgumentNullException(String.Join("\n", "Der Wert für die switch value", "darf nicht null sein."));
            }
            if (func == null)
            {
                throw new ArgumentNullException(String.Join("\n",
                    "Don't know, what to do with this switch w/o a handling function."));
            }
            // The struct constraint cannot require an enum, so this runtime check rejects other
            // value types such as int.
            if (!typeof (Enum).IsAssignableFrom(typeof (T)))
            {
                throw new ArgumentException(String.Join("\n",
                    "The generic type value must be an enum type.",
                    "Not a ",
                    typeof (T).FullName));
            }
        }
    }
}
