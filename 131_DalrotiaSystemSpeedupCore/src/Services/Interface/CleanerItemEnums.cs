/*
 * Two enums label cleaner items: which registry root an item sits under, and why it was flagged.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public enum CleanerItemRoot
    {
        rtHKCR,
        rtHKCU,
        rtHKLM,
        rtHKU,
        rtHKPD,
        rtHKCC,
        rtHKDD
    }

    public enum CleanerItemReason
    {
        /// <summary>
        /// Declared first, so it holds the value zero and is the default for any unassigned reason.
        /// </summary>
        reUndefined,
        reRegFileNotFound,
        reRegValueNotFound,
        reRegEmptyKey,
        reRegUnusedMRU,
        reRegUnusedRegItem,
        reJunkTemporary,
        reJunkSizeTooBig,
        reJunkOrphaned,
        reRegPrivateData
    }
}
