namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// SUCCESS is zero, so a default value reads as success.
    /// </summary>
    public enum BackendMessageError
    {
        SUCCESS,
        INVALID_PAYLOAD,
        SEND_FAILED,
        NO_CONNECTION,
        TIMEOUT,
        SERVER_INTERNAL_ERROR,
        SERVER_INVALID_REQUEST,
        // Members the code uses that the enum lacked.
        AcpError, AcpErrorServerError, AcpErrorUserDefined, AmsErrorInternal, AmsErrorNoNetwork, InvalidBackendRequest, None
    }
}
