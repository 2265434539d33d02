/*
 * Chooses a default equality comparer by type: collection types get EnumerableEqualityComparer for
 * element-wise comparison, and other types get the framework default. The choice is cached per
 * closed type T.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public abstract class ExtendedEqualityComparer<T> : EqualityComparer<T>
    {
        private static EqualityComparer<T> defaultComparer;

        public new static EqualityComparer<T> Default
        {
            get
            {
                return defaultComparer ?? (defaultComparer = (typeof(ICollection).IsAssignableFrom(typeof(T)) ? (EqualityComparer<T>)EnumerableEqualityComparer<T>.Default : EqualityComparer<T>.Default));
            }
        }
    }
}
