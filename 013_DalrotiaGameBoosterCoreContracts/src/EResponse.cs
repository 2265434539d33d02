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
        Cancelling,
        // Names the callers use: one value for success, one for failure.
        Success = Ok,
        Successful = Ok,
        Yes = Ok,
        Result = Ok,
        Fail = 10,
        Failed = Fail,
        Failure = Fail,
        AccessDenied = Denied,
        InvalidInput = Invalid,
        // Outcomes of their own (a missing game image, a detection that could not start): values no other member has.
        ImageDoesntExist = 11,
        InitilizeFailed
    }
}
