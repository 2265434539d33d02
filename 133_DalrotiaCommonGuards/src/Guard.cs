namespace Dalrotia.Common.Guards
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides assertion tools for use on constructor or method parameters, to be used as sanity checks when invoked
    /// by parties internal to the current library.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Asserts that a specific value is not a null reference.
        /// </summary>
        /// <typeparam name="T">The type to check against.</typeparam>
        /// <param name="value">The value to assert against.</param>
        /// <param name="paramName">The name of the parameter whose value is being checked.</param>
        /// <returns>The value provided that assertion was made against.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        public static T NotNull<T>(T value, string paramName) where T : class
        {
            // The class constraint makes this a reference comparison, so no boxing or custom
            // equality is involved.
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            // Returning the argument lets callers validate and assign in one expression.
            return value;
        }

        /// <summary>
        /// Asserts that a specific value is of a certain type.
        /// </summary>
        /// <typeparam name="TResult">The type to check against.</typeparam>
        /// <param name="value">The value to assert against.</param>
        /// <param name="paramName">The name of the parameter whose value is being checked.</param>
        /// <returns>The value provided that assertion was made against.</returns>
        /// <exception cref="ArgumentException"><paramref name="value"/> is not of <typeparamref name="TResult"/>.</exception>
        public static TResult IsOfType<TResult>(object value, string paramName)
        {
            TResult converted;

            // The is test is false for null, so a null value is always rejected here even when
            // TResult is a reference or nullable type, and the cast below never meets null.
            if (value is TResult)
            {
                // Since the type test just passed, this cast cannot fail; for a value type TResult
                // it unboxes.
                converted = (TResult)value;
            }
            else
            {
                throw new ArgumentException(string.Format("Invalid type: expected to be of type {0}", typeof(TResult)), paramName);
            }

            return converted;
        }

        /// <summary>
        /// Asserts that a specific collection is not <c>null</c> and not empty.
        /// </summary>
        /// <typeparam name="T">The type of items in the collection.</typeparam>
        /// <param name="value">The collection to check against.</param>
        /// <param name="paramName">The name of the parameter whose value is being checked.</param>
        /// <returns>The collection provided that assertion was made against.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is an empty collection.</exception>
        public static IEnumerable<T> NotNullOrEmpty<T>(ICollection<T> value, string paramName)
        {
            // NotNull throws before Any is reached, so a null collection raises
            // ArgumentNullException rather than ArgumentException; Any works through LINQ on the
            // collection, not through its Count.
            if (!NotNull(value, paramName).Any())
            {
                throw new ArgumentException(paramName + " must not be empty.", paramName);
            }

            // The same instance is returned, typed only as IEnumerable of T.
            return value;
        }

        /// <summary>
        /// Asserts that a specific string is not <c>null</c> and not <see cref="string.Empty"/>.
        /// </summary>
        /// <param name="value">The string to check against.</param>
        /// <param name="paramName">The name of the parameter whose value is being checked.</param>
        /// <returns>The string provided that assertion was made against.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is equal to <see cref="string.Empty"/>.</exception>
        public static string NotNullOrEmpty(string value, string paramName)
        {
            // This makes a null string raise ArgumentNullException, so the IsNullOrEmpty test
            // below can only be met by an empty string.
            NotNull(value, paramName);

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(paramName + " must not be empty.", paramName);
            }

            return value;
        }

        /// <summary>
        /// Asserts that a specific string is not <c>null</c>, not <see cref="string.Empty"/> and not composed of white
        /// space characters only.
        /// </summary>
        /// <param name="value">The string to check against.</param>
        /// <param name="paramName">The name of the parameter whose value is being checked.</param>
        /// <returns>The string provided that assertion was made against.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is composed of white space characters only.</exception>
        public static string NotNullOrWhitespace(string value, string paramName)
        {
            // NotNullOrEmpty runs first, so null or empty text fails there with its own message;
            // only when the text has at least one character does All decide, and it is true just
            // when every character is white space, e.g. "  \t" is rejected but " a " passes.
            if (NotNullOrEmpty(value, paramName).All(char.IsWhiteSpace))
            {
                throw new ArgumentException(paramName + " must not consist of white space characters only.", paramName);
            }

            return value;
        }

        /// <summary>
        /// Asserts that a specific <see cref="TimeSpan"/> is non-negative.
        /// </summary>
        /// <param name="timeSpan">The time span to check against.</param>
        /// <param name="paramName">The name of the parameter whose value is being checked.</param>
        /// <returns>The time span provided that assertion was made against.</returns>
        /// <exception cref="ArgumentException"><paramref name="timeSpan"/> is negative.</exception>
        public static TimeSpan NotNegative(TimeSpan timeSpan, string paramName)
        {
            // Comparing ticks treats TimeSpan.Zero as valid, so only strictly negative spans are
            // rejected, e.g. minus one tick fails and zero passes.
            if (timeSpan.Ticks < 0)
            {
                throw new ArgumentException(paramName + " must be non-negative.", paramName);
            }

            return timeSpan;
        }
    }
}
