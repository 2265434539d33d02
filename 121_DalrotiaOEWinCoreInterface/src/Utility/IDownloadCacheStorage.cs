namespace Dalrotia.OE.WinCore.Interface.Utility
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Records are keyed by Uri. Call ContainsKey first when a key may be absent. The predicate
    /// overload of Remove drops every record that matches.
    /// </summary>
    public interface IDownloadCacheStorage
    {
        /// <summary>
        /// Adds a new records.
        /// </summary>
        /// <param name="value"> value to be added. </param>
        void Add(DownloadCacheRecord value);

        /// <summary>
        /// Gets a record.
        /// </summary>
        /// <param name="key"> key of the record to get. </param>
        /// <returns> downloadCache record. </returns>
        DownloadCacheRecord Get(Uri key);

        /// <summary>
        /// Removes a record.
        /// </summary>
        /// <param name="key"> key of the record to delete. </param>
        void Remove(Uri key);

        /// <summary>
        /// Removes records satisfying a condition.
        /// </summary>
        /// <param name="predicate"> condition to satisfy. </param>
        void Remove(Predicate<DownloadCacheRecord> predicate);

        /// <summary>
        /// Checks if a record exists.
        /// </summary>
        /// <param name="key"> key to check. </param>
        /// <returns> true if the record exists. </returns>
        bool ContainsKey(Uri key);
    }
}
