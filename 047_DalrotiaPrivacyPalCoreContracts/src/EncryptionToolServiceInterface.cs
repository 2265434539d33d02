 /*
  * Result codes shared by every response, and the encryption tool contract: encrypt, decrypt,
  * hint, integrity, cancel and status calls, with lifecycle events on the client.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// <summary>
    /// Error is the zero value, so an unset Response reads Error; listed order gives Ok 1 through
    /// Cancelling 9.
    /// </summary>
    [Serializable()]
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

        // Members the callers use that the enum lacked: first the new states, then the other
        // spellings, each the same value as the state it stands for.
        None,
        /// <summary>
        /// Counting on from Cancelling 9: None is 10, Empty 11, Pending 12, NotImplemented 13,
        /// NotAcceptable 14, PathOverride 15.
        /// </summary>
        Empty,
        Pending,
        NotImplemented,
        NotAcceptable,
        PathOverride,
        /// <summary>
        /// Aliases add no values; with several names on one value, ToString may return any of them,
        /// so compare values, not names.
        /// </summary>
        OK = Ok,
        Success = Ok,
        SUCCESS = Ok,
        Successfull = Ok,
        DoneSuccessfully = Ok,
        Done = Ok,
        Accepted = Ok,
        IN_PROGRESS = InProgress,
        /// <summary>
        /// Running aliases Busy, while RUNNING and BUSY_TRY_LATER alias InProgress, so the spelling
        /// picks the value.
        /// </summary>
        Running = Busy,
        RUNNING = InProgress,
        BUSY_TRY_LATER = InProgress,
        Fail = Error,
        Failed = Error,
        Failure = Error,
        Faulted = Error,
        InternalError = Error,
        UnknownError = Error,
        UNKNOWNERROR = Error,
        INVALIDARGUMENTS = Invalid,
        AccessDenied = Denied,
        NotConnected = ConnectionError
    };

    public interface IEncryptionToolServiceBase
    {
        // Encrypt items
        DefaultResponse EncryptItems(EncryptionToolEncryptionArgs args);

        EncryptionIntegrityResponse CheckIntegrity(EncryptionToolIntegrityArgs args);

        // Decrypt items
        DefaultResponse DecryptItems(EncryptionToolDecryptionArgs args);

        EncryptionHintResponse GetPasswordHint(EncryptionToolHintArgs args);

        DefaultResponse Cancel();

        EncryptionStatusResponse GetStatus();

        EncryptionIntegrityResponse GetIntegrityStatus();
    }

    // Events that can occur during an operation
    public interface IEncryptionToolServiceClient : IEncryptionToolServiceBase
    {
        event EncryptionStartedEventHandler Started;

        event EncryptionProgressEventHandler Progress;

        event EncryptionFinishedEventHandler Finished;

        event EncryptionIntegrityCheckFinishedEventhandler IntegrityCheckFinished;
    }
}
