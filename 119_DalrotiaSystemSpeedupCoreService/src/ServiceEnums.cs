/*
 * Result enums for product update checks and installs, a two-valued BoolResult, and the kinds of
 * scanner start.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using System;

    #endregion


    [Serializable]
    public enum ProductUpdateCheckResult
    {
        NoUpdatesAvailable,
        NewUpdatesAvailable,
        Error,
    }

    [Serializable]
    public enum ProductUpdateResult
    {
        Success,
        Failed,
    }

    [Serializable]
    public enum BoolResult
    {
        /// <summary>
        /// False is the first member, so an unset BoolResult reads as False.
        /// </summary>
        False,
        True,
    }

    [Serializable]
    public enum ScannerStartType
    {
        /// <summary>
        /// None is the first member and so the default ScannerStartType.
        /// </summary>
        None,
        Normal,
        Quick,
        Merge,
        MergeOnly,
        // used by the host services (095), declared nowhere
        Manual,
        MergeScan,
        PeriodicBackground,
        SmartScan
    }
}
