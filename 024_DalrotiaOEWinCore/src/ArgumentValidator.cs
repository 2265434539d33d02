/*
 * Guard helpers that throw ArgumentNullException for a null reference or an empty nullable, or
 * ArgumentException when a caller's predicate rejects the value. The generic constraints choose
 * the overload for class arguments or Nullable<T> arguments.
 */
using System;

namespace Dalrotia.OE.WinCore
{
    public static class ArgumentValidator
    {
        public static void VerifyNotNull<T>(T argument, string argumentName)
            where T : class
        {
            if (argument == null)
                throw new ArgumentNullException(argumentName);
        }

        public static void VerifyNotNull<T>(T? argument, string argumentName)
            where T : struct
        {
            if (!argument.HasValue)
                throw new ArgumentNullException(argumentName);
        }

        public static void Verify<T>(T argument, Predicate<T> condition, string argumentName, string message)
        {
            if (!condition(argument))
                throw new ArgumentException(message, argumentName);
        }
    }
}
