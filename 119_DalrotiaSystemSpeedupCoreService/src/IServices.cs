using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Numbering starts at 1, so a default of 0 matches no named licence state.
    /// </summary>
    public enum LicenseType
    {
        LicPaidValid = 1,
        LicPaidExpired = 2,
        LicTrialValidUnused = 3,
        LicTrialValidUsed = 4,
        LicTrialExpired = 5,
        LicError = 6
    }

    /// <summary>
    /// Host only interface
    /// </summary>
    public interface ILicenseService_HostOnly
    {
        /// <summary>
        /// Set serial number
        /// </summary>
        /// <param name="serial">Serial number</param>
        void SetSerialNumber(String serial);
    }

    public interface INotificationService
    {
        NotificationCommandResponse NewMessage(NotificationNewMessageArgs args);
        NotificationMessagesResponse GetMessages(NotificationGetMessagesArgs args);
    }

    /// <summary>
    /// The numeric values are part of the contract shared by both sides. Renumbering them would
    /// change how existing messages are read.
    /// </summary>
    [Serializable]
    public enum NotificationCommandResult
    {
        Success = 0,

        Error = 1,
        // used by the host services (095), declared nowhere
        Completed
    }

    [Serializable]
    public enum NotificationMessageId
    {
        /// <summary>
        /// Ids are explicit so client and service keep the same meaning for each number.
        /// </summary>
        ScanStarted = 0,

        OptimizationStarted = 1,

        PowerModeSwitched = 2,

        AnalyzeStarted = 3,

        ApplicationUpdated = 4,

        LicenseAboutToExpire = 5,
        // used by the host services (095), declared nowhere
        DalrotiaUpdated
    }
}
