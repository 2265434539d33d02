using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.GameBooster.Infrastructure.Common
{
    /// <summary>
    /// Defines a simple key dictionary for any type of <c>this</c> object instance.
    /// </summary>
    public interface IIndexed
    {
        /// <summary>
        /// Sets and Gets values per <c>this</c> object instance.
        /// </summary>
        /// <seealso cref="GameBooster.Infrastructure.Common.IIndexedExplicit"/>.
        /// <param name="key">Key, of any conceivable object type.</param>
        /// <returns>The associated value of type <b>object</b>.</returns>
        object this[object key] { get; set; }
    }

    /// <summary>
    /// Defines a extended functionality of reading and writting values per index
    /// and accesses the index ignoring value type.
    /// </summary>
    public interface IIndexedExplicit : IIndexed
    {
        /// <summary>
        /// Sets a new value to the index table.
        /// </summary>
        /// <param name="key">The target index key.</param>
        /// <param name="value">The new value</param>
        /// <returns><c>IndexedSetterResult</c> that provides information
        /// about the old value and the update situation.</returns>
        /// <seealso cref="GameBooster.Infrastructure.Common.IndexedSetterResult"/>
        IndexedSetterResult SetValue(object key, object value);
        /// <summary>
        /// Gets the value from the index table.
        /// </summary>
        /// <param name="key">Index key.</param>
        /// <returns>The associated value.</returns>
        object GetValue(object key);
        /// <summary>
        /// Gets the type <c>T</c> value from the index table.
        /// </summary>
        /// <typeparam name="T">The specified type to be expected.</typeparam>
        /// <param name="key">The index key providing the value.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">If the key is not part of the table.</exception>
        /// <exception cref="System.InvalidCastException">If the return type is not assignable from the associated type in the table.</exception>
        /// <returns>The associated value or null, if assignable from the type.</returns>
        T GetValue<T>(object key);
    }

    /// <summary>
    /// Defines a exposed set of easy usable <c>IDictionary<></c> functions on an indexed object value table.
    /// </summary>
    /// <remarks>
    /// This interface is notable for the search queries to be used by any query provider.
    /// </remarks>
    public interface IIndexedPropertiesTable : IIndexedExplicit
    {
        /// <summary>
        /// Evaluates, whether a key exists already.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>Wether this table has a value associated already.</returns>
        bool ContainsKey(object key);
        /// <summary>
        /// Adds an indexed value to the table.
        /// </summary>
        /// <param name="key">The index key to provide the value.</param>
        /// <param name="value">The value associated with the key.</param>
        void Add(object key, object value);
        /// <summary>
        /// Removes a key and the assigned value from the index table.
        /// </summary>
        /// <param name="key">The index key to be removed.</param>
        void Remove(object key);
        /// <summary>
        /// Gest an enumeration of all keys in the property table.
        /// </summary>
        IEnumerable<string> Keys { get; }
        /// <summary>
        /// Checks whether a internal indexed value is equal to a new propopsed value.
        /// </summary>
        /// <param name="key">The index key to the internal value.</param>
        /// <param name="newValue">The new value to be tested.</param>
        /// <returns>True, if value equality function recognizes no inequality.</returns>
        bool AreEqual(object key, object newValue);
        /// <summary>
        /// Provides a string enumeration of all contained explicit keys.
        /// </summary>
        /// <returns>The string representation of all available keys.</returns>
        IEnumerable<string> GetKeys();
        /// <summary>
        /// Gets the internal data table for advanced appliences.
        /// </summary>
        Dictionary<string, object> Data { get; }
        /// <summary>
        /// Brings in a given dictionary of unspecified key types into the internal <c>Data</c>
        /// dictionary.
        /// </summary>
        /// <param name="sourceTable">The initial table with unspecified key types.</param>
        /// <remarks>
        /// Use this function very wisely, since it will not do any kind of check,
        /// overwriting or so. It's just important that all keys contain just valid strings. That's it.
        /// </remarks>
        void UncheckedClone(Dictionary<object, object> sourceTable);
    }

    /// <summary>
    /// Provides single control over a owner object with <c>IndexedPropertiesTable</c>...
    /// </summary>
    /// <remarks>
    /// Once the provider is instanciated with a target, the target's property 
    /// context will be replaced by this provider. This should say: Accessing the original table is not possible
    /// for the target. The original table no longer exists then, since it got stored in the provider.
    /// 
    /// Optionally, a developer can unregister the provider from its target <c>IIndexedDataProvider</c>, which will
    /// provide the original table again.
    /// 
    /// If the original table needs to be recreated, admit null to the property <c>ConsumerPropertiesTable</c> and after that,
    /// another instance of  <c>IndexedPropertiesTable</c>.
    /// </remarks>
    public interface IIndexedPropertyChangeProvider : IIndexedExplicit
    {
        /// <summary>
        /// Gets or sets the target- as well the stored internal <c>IndexedPropertiesTable</c>.
        /// </summary>
        /// <seealso cref="GameBooster.Infrastructure.Common.IndexedPropertyChangeProvider"/>
        IIndexedExplicit ConsumerPropertiesTable { get; set; }
        /// <summary>
        /// Raises before a new value is written to the target's <c>IndexedPropertiesTable</c>.
        /// </summary>
        event BeforeIndexedPropertyChangedHandler OnBeforeIndexedPropertyChanged;
        /// <summary>
        /// Raises when a value is read from the change provider.
        /// </summary>
        event GetIndexedPropertyEventHandler OnGetIndexedProperty;
        /// <summary>
        /// Raises when an explicit indexed propety has changed at the target's <c>IndexedPropertiesTable</c>.
        /// </summary>
        event IndexedPropertyChangedEventHandler OnIndexedPropertyChanged;
    }

    /// <summary>
    /// Defines a subject to be index-path targetable and allowes the communication of the table to owners and other
    /// listening participants, which need the direct access to it.
    /// </summary>
    public interface IIndexedDataProvider
    {
        /// <summary>
        /// Gets or sets the internal targetable <c>IndexedPropertiesTable</c>.
        /// </summary>
        /// <seealso cref="GameBooster.Infrastructure.Common.IndexedPropertiesTable"/>
        IIndexedExplicit IndexedTable { get; set; }
    }
}
