namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Process integrity level. Windows Vista and above only.
    /// </summary>
    public enum IntegrityLevel
    {
        /// <summary>
        /// The untrusted integrity level.
        /// </summary>
        Untrusted = 0,

        /// <summary>
        /// The low integrity level.
        /// </summary>
        Low = 1,

        /// <summary>
        /// The medium integrity level.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// The medium plus integrity level.
        /// </summary>
        MediumPlus = 3,

        /// <summary>
        /// The high integrity level.
        /// </summary>
        High = 4,

        /// <summary>
        /// The system integrity level.
        /// </summary>
        System = 5,

        /// <summary>
        /// The protected process integrity level.
        /// </summary>
        ProtectedProcess = 6
    }
}
