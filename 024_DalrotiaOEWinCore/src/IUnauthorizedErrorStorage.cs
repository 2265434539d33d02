using Dalrotia.Acp.Messages;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Stores the last unauthorized error which could have been received / returned from the INamedPipeAuthentication Interface implementations interface
    /// </summary>
    public interface IUnauthorizedErrorStorage
    {
        /// <summary>
        /// The last unathorized error message
        /// </summary>
        string LastError { get; }
        /// <summary>
        /// Sets the last unathorized error message
        /// </summary>
        /// <param name="message">Unauthorized error message to be stored</param>
        void SetError(Message message);

        /// <summary>
        /// Sets the last unathorized error message
        /// </summary>
        /// <param name="message">Unauthorized error message to be stored</param>
        void SetError(string message);

        /// <summary>
        /// Deletes the last unathorized error message 
        /// </summary>
        void Clear();
    }
}
