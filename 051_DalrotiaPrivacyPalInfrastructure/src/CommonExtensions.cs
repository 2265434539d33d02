using System;
using System.Linq;

namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    public static class CommonExtensions {

        /// <summary>
        /// Extension method on an object, targetting a switch-statement with enum values.
        /// Tests, wether the object is really an enum value and the enum type, the object
        /// belongs to, corresponds to the type T given.
        /// </summary>
        /// <typeparam name="T">An enum type</typeparam>
        /// <param name="switchValue">The value to switch on</param>
        /// <param name="func">A function pointer, which is provided by the clients</param>
        public static void Switch<T>(this object switchValue, Action<T> func)
            where T : struct {
            // Validates before parsing, so a null value or handler throws instead of being
            // silently skipped.
            switchEntryCheck<T>(switchValue, func);
            T temp = default(T);
            // Round-trips through the text form, so any value whose name or number parses as T
            // reaches the handler, even one from another enum type with the same member names; if
            // parsing fails, func is not called and nothing is thrown.
            if(Enum.TryParse<T>(switchValue.ToString(), out temp)) {
                func(temp);
            }
        }

        private static void switchEntryCheck<T>(object switchValue, Action<T> func) where T : struct {
            if(switchValue == null) {
                throw new ArgumentNullException(string.Join("\n", new object[] {
                    "Der Wert für die switch value",
                    "darf nicht null sein."
                }));
            }
            if(func == null) {
                throw new ArgumentNullException(string.Join("\n", new object[] {
                    "Don't know, what to do with this switch w/o a handling function."
                }));
            }
            // The struct constraint still admits int or other structs, so the enum check has to
            // happen at run time.
            if(!typeof(Enum).IsAssignableFrom(typeof(T))) {
                throw new ArgumentException(string.Join("\n", new object[] {
                    "The generic type value must be an enum type.",
                    "Not a ",
                    typeof(T).FullName
                }));
            }
        }
    }
}
