using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Serializable so the status can cross the process boundary; members are numbered by position,
    /// so reordering changes the values on the wire.
    /// </summary>
    [Serializable]
    public enum EResponse
    {
        Error,
        Ok,
        Denied,
        Finished,
        InProgress,
        Initializing,
        Busy,
        Invalid,
        ConnectionError,
        Cancelling,
        Cancelled
    }
}
