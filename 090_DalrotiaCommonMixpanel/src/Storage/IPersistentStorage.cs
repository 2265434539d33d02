using System.Collections.Generic;

namespace Dalrotia.Common.Mixpanel.Storage
{
    /// <summary>
    /// Interface for a persistent storage capable of handling data of type T.
    /// </summary>
    interface IPersistentStorage<T> where T : class
    {
        /// <summary>
        /// Enumerates the existent records in the specified path.
        /// </summary>
        /// <returns>An enumeration of persistent storage interface implementations.</returns>
        IEnumerable<IPersistentStorageRecord<T>> EnumerateRecords();

        /// <summary>
        /// Tries to add the specified item (of type T) to the storage.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="result">If the operation is a success, this property represents the add item as a record.</param>
        /// <returns>Indicates the success of the operation.</returns>
        bool TryAdd(T item, out IPersistentStorageRecord<T> result);

        /// <summary>
        /// Tries to load a specific item (of type T), saved on a file, as a record.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="record">The tried loaded record item.</param>
        /// <returns>Indicates the success of the operation.</returns>
        bool TryLoadRecord(string file, out IPersistentStorageRecord<T> record);
    }
}
