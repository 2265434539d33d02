/*
 * Stores property values in a dictionary keyed by each key's ToString form, so 5 and "5" address
 * the same entry. Reading an absent key gives null. A write is skipped when the new value equals
 * the stored one, and every write reports the old and new values through IndexedSetterResult. The
 * explicit members route through the private getValue and setValue helpers, and the indexer,
 * GetValue, SetValue and Remove paths lock the dictionary.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public class IndexedPropertiesTable : IIndexedPropertiesTable
    {
        #region private variables

        private Dictionary<string, object> m_table = new Dictionary<string, object>();

        #endregion

        #region IIndexed<TKey> Members

        /// <summary>
        /// Both accessors go through the explicit GetValue and SetValue, so they share the lock and
        /// the equality check.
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

        /// <summary>
        /// Add is only SetValue, so adding an existing key overwrites it instead of throwing.
        /// Adding null for a missing key stores nothing.
        /// </summary>
        void IIndexedPropertiesTable.Add(object key, object value)
        {
            _this.SetValue(key, value);
        }

        void IIndexedPropertiesTable.Remove(object key)
        {
            string l_key = checkKey(key);
            lock (m_table)
            {
                // Removing an absent key throws, unlike Dictionary.Remove.
                if (!m_table.ContainsKey(l_key))
                {
                    throw new KeyNotFoundException();
                }
                m_table.Remove(l_key);
            }
        }

        object IIndexedExplicit.GetValue(object key)
        {
            lock (m_table)
            {
                return getValue(key);
            }
        }

        T IIndexedExplicit.GetValue<T>(object key)
        {
                // Delegates to the locking untyped GetValue, so the type checks below run outside
                // the lock.
                object l_value = ((IIndexedExplicit)this).GetValue(key);
                if (l_value is T)
                {
                    return (T) l_value;
                }
                // A missing key and a stored null are indistinguishable here; both throw for
                // non-nullable value types and give default for reference and nullable types.
                if (l_value == null)
                {
                    if (typeof (T).IsValueType && Nullable.GetUnderlyingType(typeof (T)) == null)
                    {
                        throw new KeyNotFoundException(String.Join("\n", String.Join(" ", "Der Wert für den Schlüssel", key), "ist nicht belegt."));
                    }
                    return default (T);
                }
                // Boxed values are not converted, so a stored int read as long ends up here.
                throw new InvalidCastException(String.Join("\n", "Der Typ", typeof(T).FullName, "entspricht nicht dem erwarteten Typ", l_value.GetType().FullName + "."));
        }

        IndexedSetterResult IIndexedExplicit.SetValue(object key, object value)
        {
            lock (m_table)
            {
                return setValue(key, value);
            }
        }

        bool IIndexedPropertiesTable.AreEqual(object key, object newValue)
        {
            return object.Equals(getValue(key), newValue);
        }

        /// <summary>
        /// Copies each source entry under its key's string form and overwrites existing entries. It
        /// skips SetValue's equality check and result reporting.
        /// </summary>
        void IIndexedPropertiesTable.UncheckedClone(Dictionary<object, object> sourceTable)
        {
            foreach (KeyValuePair<object,object> kvp in sourceTable)
	        {
                m_table[kvp.Key.ToString()] = kvp.Value;
	        }
        }
        
        #region helpers
        private static string checkKey(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("Der Schlüssel darf nicht null sein.");
            }
            return key.ToString();
        }

        private object getValue(object key)
        {
            string l_key = checkKey(key);
            if (m_table.ContainsKey(l_key))
            {
                return m_table[l_key];
            }
            else
            {
                return null;
            }
        }

        private IndexedSetterResult setValue(object key, object value)
        {
            IndexedSetterResult l_result = new IndexedSetterResult(getValue(key), value);
            // Example: setting a missing key to null gives old null and new null, so AreEqual is
            // true, nothing is stored and ContainsKey stays false.
            if (!l_result.AreEqual)
            {
                m_table[key.ToString()] = value;
            }
            return l_result;
        }

        #endregion

        #region local helpers
        /// <summary>
        /// Casts this to the interface so that the explicit implementations can be called from
        /// inside the class.
        /// </summary>
        private IIndexedPropertiesTable _this
        {
            get { return this; }
        }
        #endregion

        #region explicit implementations + delegation
        IEnumerable<string> IIndexedPropertiesTable.Keys
        {
            get { return m_table.Keys; }
        }

        IEnumerable<string> IIndexedPropertiesTable.GetKeys()
        {
            return m_table.Keys;
        }

        /// <summary>
        /// Returns the live backing dictionary itself, so writes made through it skip setValue's
        /// equality check.
        /// </summary>
        Dictionary<string, object> IIndexedPropertiesTable.Data
        {
            get
            {
                return m_table;
            }
        }
        #endregion

        #endregion

    }
}
