using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Filecache for structured settings to have atomicity with the process communication
    /// </summary>
    public interface IOeSharedSettingsAccessor
    {
        /// <summary>
        /// Raised when the file is changed
        /// </summary>
        event EventHandler<OeSharedSettingsChangedEventArgs> OeSharedSettingsChanged;

        /// <summary>
        /// Raised on removal
        /// </summary>
        event EventHandler<EventArgs<string>> OeSharedSettingsRemoved;

        /// <summary>
        /// Name of the cache
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Directory where the cache is
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// Config storage file path
        /// </summary>
        string BackupFilePath { get; set; }

        /// <summary>
        /// Clears the whole configstore
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Clears the cache for a key 
        /// </summary>
        /// <param name="key">The key to delete</param>
        void ClearCache(string key);

        /// <summary>
        /// Sets the key to the value
        /// </summary>
        /// <param name="key">The name of the value to be overwritten.</param>
        /// <param name="value">The value to be written</param>
        void Set(string key, string value);

        /// <summary>
        /// Gets the value from the cache
        /// </summary>
        /// <param name="key">The name of the value to be returned.</param>
        /// <returns>Value of the key</returns>
        string Get(string key);

        /// <summary>
        /// Does the entry exist in the storage
        /// </summary>
        /// <param name="key">The name of the value to be checked if exist.</param>
        /// <returns>Value of the key</returns>
        bool DoesExist(string key);

        /// <summary>
        /// Removes the key
        /// </summary>
        /// <param name="key">The name of the value to be removed.</param>
        void Remove(string key);
    }
}
