namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Process start strategy.
    /// </summary>
    public enum ProcessStartBehavior
    {
        /// <summary>
        /// Start process in user session.
        /// </summary>
        StartInUserSession, // Must be only used upon a user/session request (e.g. open a site)
        /// <summary>
        /// Run process as current user.
        /// </summary>
        RunProcessAsCurrentUser, // Can be used also from service (e.g. trigger the service from an app/UI)
        /// <summary>
        /// Run process in system session.
        /// </summary>
        RunInSystemSession, // Can be only used in a service action context
        // Members the service host (061) uses that the enum lacked.
        SetupTypeSetup, RunInElevatedUserSessionForced, RunInCurrentContextForced, HiddenBreakAway
    }

    /// <summary>
    /// Mixpanel end action type.
    /// </summary>
    public enum MixPanelEndActionEventType //Mixpanel merges this property with the track_type
    {
        /// <summary>
        /// Success handler event.
        /// </summary>
        Success,
        /// <summary>
        /// Cancel handler event.
        /// </summary>
        Cancel,
        /// <summary>
        /// Error handler event.
        /// </summary>
        Error,
        /// <summary>
        /// Skip handler event.
        /// </summary>
        Skip,

        // Names the service host (061/021) uses for the same outcomes.
        Aborted, Canceled, Cancelled, Fail, Failed, Failure, Skipped
    }
}
