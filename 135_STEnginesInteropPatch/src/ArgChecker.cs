/*
 * Static guards that throw the standard argument exceptions, each naming the offending parameter,
 * for null values, null or empty strings in a sequence, non-positive numbers, and values outside
 * an inclusive range.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ST.Engines.Interop.Patch
{
    /// <summary>Argument checks of the scan parameter setters.</summary>
    internal static class ArgChecker
    {
        internal static void ThrowIfNull(string name, object value)
        {
            if (value == null) throw new ArgumentNullException(name);
        }

        /// <summary>
        /// The sequence itself must not be null; check it with ThrowIfNull first.
        /// </summary>
        internal static void ThrowIfElementNullOrEmpty(string name, IEnumerable<string> values)
        {
            if (values.Any(string.IsNullOrEmpty)) throw new ArgumentException("An element is null or empty.", name);
        }

        internal static void ThrowIfElementNotPositive(string name, IEnumerable<int> values)
        {
            if (values.Any(v => v <= 0)) throw new ArgumentOutOfRangeException(name, "An element is not positive.");
        }

        internal static void ThrowIfNotInRange(string name, int value, int min, int max)
        {
            // Both bounds are allowed: with min 1 and max 10, 10 passes and 11 throws.
            if (value < min || value > max) throw new ArgumentOutOfRangeException(name, value, $"Must be from {min} through {max}.");
        }
    }
}
