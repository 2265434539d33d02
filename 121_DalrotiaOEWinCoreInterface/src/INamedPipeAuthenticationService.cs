namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    ///     Returnvalue of the authentication
    /// </summary>
    public enum NamedPipeAuthenticationResult
    {
        /// <summary>
        ///     Authentication was successful.
        /// </summary>
        Succeeded,

        /// <summary>
        ///     Authentication failed.
        ///     Indicates that the client process is not trusted.
        /// </summary>
        Failed
    }

    /// <summary>
    ///     Authenticate another process
    /// </summary>
    public interface INamedPipeAuthenticationService
    {
        /// <summary>
        /// Returns Failed when the client process cannot be authenticated.
        /// </summary>
        NamedPipeAuthenticationResult Authenticate(NamedPipeAuthenticationToken token);
    }

    /// <summary>
    /// Validate returns nothing, so a failed check can only be reported by throwing.
    /// </summary>
    public interface ISignatureValidator
    {
        void Validate(string fileName);
        /// <summary>
        /// Overload for checking several files in one call.
        /// </summary>
        void Validate(System.Collections.Generic.List<string> files);
    }
}
