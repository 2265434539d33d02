/*
 * Extends the explicit indexed store with key lookup, removal, key listing and bulk copy. Keys and
 * Data are exposed as strings, so entries are keyed by their string form.
 */
using System.Collections.Generic;
namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public interface IIndexedPropertiesTable : IIndexedExplicit
    {
        bool ContainsKey(object key);
        void Add(object key, object value);
        void Remove(object key);
        IEnumerable<string> Keys { get; }
        bool AreEqual(object key, object newValue);
        IEnumerable<string> GetKeys();
        Dictionary<string, object> Data { get; }
        void UncheckedClone(Dictionary<object, object> sourceTable);
    }
}
