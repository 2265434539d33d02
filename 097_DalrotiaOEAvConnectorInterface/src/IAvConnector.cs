using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.AvConnector.Interface
{
    public interface IAvConnector : IServiceStatusProvider
    {
        /// <summary>
        /// Access to internal av service status data structure.
        /// </summary>
        ServiceStatus<AvStatusData> AvServiceStatusData { get; }
    }

    /// <summary>
    /// Values must stay 0 and 1; they are sent as the "umbrella" integer.
    /// </summary>
    public enum SystrayStatus : ushort
    {
        UmbrellaOpen = 1,
        UmbrellaClosed = 0
    }

    /// <summary>
    /// Numbers are serialized as-is; renumbering breaks existing receivers.
    /// </summary>
    public enum AvModuleStatus
    {
        Unknown = 0,
        NotInstalled = 1,
        NotActive = 2,
        Active = 3,
        Stopped = 4,
        Problem = 5,
        // Members the AV status reporter (098) uses that the enum lacked.
        ActiveWithWarning = 6,
        ActiveWithError = 7,
        // Members the service host (061) uses that the enum lacked.
        Enabled = Active, Warn = NotActive,
        // Members the AV app-statuses repository (098) uses that the enum lacked.
        Installed = Active, Disabled = NotActive
    }

    /// <summary>
    /// Valid is 0, so a default-initialized value reads as Valid.
    /// </summary>
    public enum LicenseType : ushort
    {
        Valid = 0,
        Eval = 1,
        Invalid = 2
    }
}
