using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public enum EResponse
    {
        /// <summary>
        /// Error is 0, so an unassigned Response reads as Error.
        /// </summary>
        Error = 0,
        Ok,
        Denied,
        Finished,
        InProgress,
        Initializing,
        Busy,
        Invalid,
        ConnectionError,
        Cancelling
    }
}
