/*
 * Stores values in a dictionary keyed by the string form of any key object. Every interface member
 * is implemented explicitly, so callers must use an interface reference. The indexer, Add and the
 * typed getter route through the private _this view into the locked GetValue or SetValue, which
 * call the unlocked getValue and setValue helpers. Keys are converted with ToString, so 1 and "1"
 * address the same entry. A write whose value equals the current one leaves the dictionary
 * untouched, and UncheckedClone, ContainsKey, Keys and Data reach the dictionary without the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.GameBooster.Infrastructure.Common
{
    public class IndexedPropertiesTable : IIndexedPropertiesTable
    {
        /// <summary>
        /// Serves as the lock object for the locked paths, and Data returns this same instance
        /// rather than a copy.
        /// </summary>
        private Dictionary<string, object> m_table = new Dictionary<string, object>();

        #region IIndexed Members

        /// <summary>
        /// Reads through GetValue and Remove go through the lock; ContainsKey, AreEqual, Keys and Data
        /// do not lock.
        /// </summary>
        object IIndexed.this[object property]
        {
            get { return ((IIndexedExplicit) _this).GetValue(property); }
            set { _this.SetValue(property, value); }
        }

        #endregion

        #region IIndexedPropertiesTable Members

        bool IIndexedPropertiesTable.ContainsKey(object key)
        {
            return m_table.ContainsKey(checkKey(key));
        }

        void IIndexedPropertiesTable.Add(object key, object value)
        {
            _this.SetValue(key, value);
        }

        void IIndexedPropertiesTable.Remove(object key)
        {
            var realKey = checkKey(key);
            lock (m_table)
            {
                if (!m_table.ContainsKey(realKey))
                {
                    // Removing a missing key throws instead of being ignored.
                    throw new KeyNotFoundException();
                }
                m_table.Remove(realKey);
            }
        }

        #endregion

        #region IIndexedExplicit Members

        object IIndexedExplicit.GetValue(object key)
        {
            lock (m_table)
            {
                return getValue(key);
            }
        }

        /// <summary>
        /// A missing key and a stored null look the same here: both throw for non-nullable value types
        /// and give default(T) for reference and nullable types.
        /// </summary>
        T IIndexedExplicit.GetValue<T>(object key)
        {
            // Goes through the locked GetValue, which returns null for a missing key rather than
            // throwing.
            var val = ((IIndexedExplicit) _this).GetValue(key);
            if (val is T)
            {
                return (T)val;
            }
            if (val == null)
            {
                // Example: on a missing key, GetValue<int> throws KeyNotFoundException, while
                // GetValue<int?> or GetValue<string> returns null.
                if (typeof(T).IsValueType && Nullable.GetUnderlyingType(typeof(T)) == null)
                {
                    throw new KeyNotFoundException(String.Join("\n", 
                        String.Join(" ", "Der Wert für den Schlüssel", key),
                        "ist nicht belegt."));
                }
                return default(T);
            }
            // A stored value of another type, such as a string read as int, ends here with
            // InvalidCastException.
            throw new InvalidCastException(String.Join("\n",
                "Der Typ", typeof(T).FullName, "entspricht nicht dem erwarteten Typ",
                 val.GetType().FullName + "."));
        }

        IndexedSetterResult IIndexedExplicit.SetValue(object key, object value)
        {
            lock (m_table)
            {
                return setValue(key, value);
            }
        }

        #endregion

        #region IIndexedPropertiesTable Members


        bool IIndexedPropertiesTable.AreEqual(object key, object newValue)
        {
            // Takes no lock; a missing key reads as null, so AreEqual(key, null) is true for both
            // an absent key and a stored null.
            return Object.Equals(getValue(key), newValue);
        }

        void IIndexedPropertiesTable.UncheckedClone(Dictionary<object, object> sourceTable)
        {
            foreach (var pair in sourceTable)
            {
                // Later pairs whose keys have the same string form overwrite earlier ones, and
                // existing entries with that string are replaced.
                m_table[pair.Key.ToString()] = pair.Value;
            }
        }

        private static string checkKey(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("Der Schlüssel darf nicht null sein.");
            }
            // Distinct key objects with the same ToString output share one entry.
            return key.ToString();
        }

        private object getValue(object key)
        {
            var realKey = checkKey(key);
            if (m_table.ContainsKey(realKey))
            {
                return m_table[realKey];
            }
            // A missing key yields null instead of throwing.
            return null;
        }

        private IndexedSetterResult setValue(object key, object value)
        {
            // The result is built before the write so it holds the previous value, and getValue
            // also rejects a null key before anything is stored.
            var result = new IndexedSetterResult(getValue(key), value);

            if (!result.AreEqual)
            {
                // Skipping equal writes means that when a new value is Equals-equal to the stored
                // one, the old instance stays in the table.
                m_table[key.ToString()] = value;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Casting this to the interface lets the class call its own explicitly implemented
        /// members.
        /// </summary>
        private IIndexedPropertiesTable _this
        {
            get { return this; }
        }


        #region IIndexedPropertiesTable Members


        IEnumerable<string> IIndexedPropertiesTable.Keys
        {
            // Returns the dictionary's live key collection, so later adds and removals show
            // through it.
            get { return m_table.Keys; }
        }

        IEnumerable<string> IIndexedPropertiesTable.GetKeys()
        {
            return m_table.Keys;
        }

        #endregion

        #region IIndexedPropertiesTable Members


        Dictionary<string, object> IIndexedPropertiesTable.Data
        {
            get { return m_table; }
        }

        #endregion
    }
}
