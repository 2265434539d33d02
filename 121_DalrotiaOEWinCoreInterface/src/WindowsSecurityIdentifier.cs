namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Useful Constants for Windows Security Identifiers.
    /// </summary>
    public static class WindowsSecurityIdentifier
    {
        /// <summary>
        /// Defines a system account that is trusted by the operating system. 
        /// </summary>
        public const string LocalSystemSid = "S-1-5-18";
    }
}
