namespace Dalrotia.Optimizer.Common.Tools {
    /// <summary>
    /// Each value is a single bit, so modules combine with OR. DeviceOptimization is a mask of the
    /// Application, Thread and bit-13 flags.
    /// </summary>
    [System.Flags]
    public enum LogModule : uint {
        General         = 1 << 0,
        Startup         = 1 << 1,
        Communication   = 1 << 2,
        Unity           = 1 << 3,
        Settings        = 1 << 4,
        License         = 1 << 5,
        Service         = 1 << 6,
        Mixpanel        = 1 << 8,
        Application     = 1 << 14,
        Thread          = 1 << 16,
        DigitalTraces   = 1 << 17,
        Shredder        = 1 << 18,
        PrivacyProfile  = 1 << 15,
        DeviceOptimization = 1 << 13 | 1 << 14 | 1 << 16,

        /// <summary>
        /// All 32 bits are set, so Any matches every module, including future ones.
        /// </summary>
        Any  = 0xFFFFFFFF
    }
}
