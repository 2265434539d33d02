using System;

namespace Dalrotia.Common.Mixpanel.Storage
{
    /// <summary>
    /// An interface instance that represents a saved item (record) of the type T in a persistent storage.
    /// </summary>
    interface IPersistentStorageRecord<T> : IDisposable 
        where T : class
    {
        /// <summary>
        /// Gets the actual item (of the type T) that is saved in the storage as this instance record.
        /// </summary>
        T Item { get; }

        /// <summary>
        /// Gets the name of the file associated with this record.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Deletes this record instance from the storage.
        /// </summary>
        /// <returns>Indicates the success of the operation.</returns>
        bool Delete();

        /// <summary>
        /// Moves this record instance to the specified new path.
        /// </summary>
        /// <param name="newPath">The value of the new path.</param>
        /// <returns>Indicates the success of the operation.</returns>
        bool Move(string newPath);

        /// <summary>
        /// Tries to save this record, if it has been deleted or moved.
        /// </summary>
        /// <param name="record">If the operation is a success, this property gets the new record instance.</param>
        /// <returns>Indicates the success of the operation.</returns>
        bool TrySave(out IPersistentStorageRecord<T> record);
    }
}
