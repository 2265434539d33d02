/*
 * Compares two values element by element when they are enumerable, walking both enumerators in
 * step and stopping at the first length or element mismatch. Elements are compared with their own
 * Equals, after a null check. A lazily created shared instance is exposed through Default, which
 * hides the base property; ExtendedEqualityComparer hands this instance out for collection types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Enumerates element of IEnumerable objects to asses equality.  Makes sure that underlying object
    /// react same as built-in List objects to Equals().
    /// </summary>
    /// <typeparam name="T">IEnumerable type</typeparam>
    public class EnumerableEqualityComparer<T> : EqualityComparer<T>
    {
        private static EnumerableEqualityComparer<T> defaultComparer;

        public static new EnumerableEqualityComparer<T> Default
        {
            // Created on first access; because of the new keyword, EqualityComparer<T>.Default
            // still returns the framework comparer.
            get { return defaultComparer ?? (defaultComparer = new EnumerableEqualityComparer<T>()); }
        }

        public override bool Equals(T value1, T value2)
        {
            var enumerable1 = value1 as IEnumerable;
            var enumerable2 = value2 as IEnumerable;

            // Values that are not enumerable, including two nulls, are treated as equal.
            if (enumerable1 == null && enumerable2 == null)
            {
                return true;
            }

            if ((enumerable1 == null) != (enumerable2 == null))
            {
                return false;
            }

            var enumerator1 = enumerable1.GetEnumerator();
            var enumerator2 = enumerable2.GetEnumerator();

            while (true)
            {
                var list1HasElement = enumerator1.MoveNext();
                var list2HasElement = enumerator2.MoveNext();

                // Catches different lengths; for example, [1,2] against [1,2,3] fails on the third
                // step, when only the second enumerator advances.
                if (list1HasElement != list2HasElement)
                {
                    return false;
                }

                if (!list1HasElement)
                {
                    break;
                }

                // When element equals null, compare with Object.Equals to prevent null reference exceptions
                if (enumerator1.Current == null)
                {
                    if (enumerator2.Current != null)
                    {
                        return false;
                    }
                }
                else
                {
                    if (!enumerator1.Current.Equals(enumerator2.Current))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override int GetHashCode(T obj)
        {
            // Every value gets the same hash, so hash-based collections must fall back to Equals
            // for all of them.
            return this.GetType().Name.GetHashCode();
        }
    }
}
