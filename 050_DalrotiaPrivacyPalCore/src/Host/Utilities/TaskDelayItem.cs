namespace Dalrotia.PrivacyPal.Core.Host.Utilities
{
    /// <summary>
    /// Delay classes for scheduled tasks. Only Immediate has an explicit value, and the rest count
    /// up from it.
    /// </summary>
    public enum TaskDelayItem
    {
        Immediate = 0,
        ShortDelay,
        MediumDelay,
        LongDelay,
        Somewhen,
        OneDay,

        // Members the host uses that the enum lacked, as the delay classes they take
        AcpInitDelay = Immediate,
        LicenseValidationDelay = ShortDelay
    };
}
