using System.Net;

namespace Dalrotia.Common.Mixpanel.Processing
{
    /// <summary>
    /// Provides an interface for calculating accurate current DateTime
    /// considering the local client time and the server headers sent
    /// by requests.
    /// </summary>
    internal interface IServerTimeProvider
    {
        /// <summary>
        /// Returns the adjusted current time based on a previous
        /// server time reference (obtained via server headers).
        /// The providers should initialize the state for this method with the
        /// first "AdjustOffset" request in order to establish a correct reference.
        /// Returns null in case a null client time was used for adjusting offset
        /// or if the client time is inferior to a previously registered time.
        /// </summary>
        System.DateTime? TryGetAdjustedDateTime(System.DateTime clientDateTime);

        /// <summary>
        /// Calculates the offset between the specified local client time and a date time
        /// provided by the server in the request headers. The offset is used in order
        /// to calculate accurate DateTime values when requested via the other interface
        /// methods.
        /// 
        /// This method should be called as many times as needed in order to provide
        /// accurate current time for all consumers.
        /// </summary>
        bool AdjustOffset(System.DateTime clientDateTime, WebHeaderCollection responseHeaders);

        /// <summary>
        /// Indicates if the implementation has been initialized. "Initialize"
        /// should be called first for this property to return true.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initializes the provider state. Should be called first in order
        /// to be able to work with the other methods.
        /// </summary>
        bool Initialize();
    }
}
