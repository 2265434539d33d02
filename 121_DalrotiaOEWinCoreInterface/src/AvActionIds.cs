/*
 * Numeric action ids for protection states; many later names alias the original values, so two
 * names can share one number.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Because aliases share values, ToString on such a value may return either name, and a switch
    /// cannot have two case labels for names with the same value.
    /// </summary>
    public enum AvActionIds
    {
        NoMessage = -1, // Special value, identifies missing message.

        ComputerSecure = 0,
        UpdateError = 1,
        /// <summary>
        /// Ids 2 to 13 come in groups of four in the order guard, webguard, mailguard, firewall:
        /// disabled, then stopped, then unknown, so WebguardStopped is WebguardDisabled plus four,
        /// 3 + 4 = 7.
        /// </summary>
        GuardDisabled = 2,
        WebguardDisabled = 3,
        MailguardDisabled = 4,
        FirewallDisabled = 5,
        GuardStopped = 6,
        WebguardStopped = 7,
        MailguardStopped = 8,
        FirewallStopped = 9,
        GuardUnknown = 10,
        WebguardUnknown = 11,
        MailguardUnknown = 12,
        FirewallUnknown = 13,
        LicenseError = 14,
        MultipleServiceError = 15,
        RestartRequired = 16,
        UpdateAvailable = 17,
        /// <summary>
        /// The values are explicit and not contiguous: 20 and 22 to 32 have no name, so switch on
        /// names, not on numeric ranges.
        /// </summary>
        ErrorOccurred = 21,
        GuardSnoozed = 33,
        WebguardSnoozed = 34,
        MailguardSnoozed = 35,
        // Members the service host (061) uses that the enum lacked.
        ActionUnkown = NoMessage, SecureAction = ComputerSecure, UpdateErrorAction = UpdateError, DisabledAction = GuardDisabled, WsDisabledAction = WebguardDisabled, MailDisabledActions = MailguardDisabled, FirewallDisabledAction = FirewallDisabled, ShutdownAction = GuardStopped, WsShutdownAction = WebguardStopped, MailShutdownAction = MailguardStopped, FirewallShutdownAction = FirewallStopped, UnknownAction = GuardUnknown, WsUnknownAction = WebguardUnknown, MailUnknownAction = MailguardUnknown, FirewallUnknownAction = FirewallUnknown, LicenseErrorAction = LicenseError, AppInstallError = RestartRequired, LastEventOptionsAndChangelogUpdateMessage = UpdateAvailable, LastEventErrorOccurred = ErrorOccurred, SnoozedAction = GuardSnoozed, WsSnoozedAction = WebguardSnoozed, MailSnoozedActions = MailguardSnoozed, AVAIL_PROT_STATE_GUARDDOWN = GuardDisabled, UpdateCompleted = 18, Get = 19
    }
}
