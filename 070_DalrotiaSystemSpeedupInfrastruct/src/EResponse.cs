using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface
{
    [Serializable]
    // ReSharper disable once UnusedMember.Global
    public enum EResponse
    {
        /// <summary>
        /// Error is value zero, so an unset or default EResponse reads as Error.
        /// </summary>
        Error,
        Ok,
        /// <summary>
        /// Will be used by the service when it denies an action.
        /// </summary>
        Denied,
        Finished,
        InProgress,
        Initializing,
        Busy,
        Invalid,
        ConnectionError,
        Cancelling,
        /// <summary>
        /// Appending new members at the end keeps existing numeric values stable.
        /// </summary>
        False,

    }
}
