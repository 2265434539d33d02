/*
 * Turns antivirus status data into a localized message. Only ExtendedStatusData produces text: its
 * StatusMessageId is cast to AvActionIds and matched in a switch. Service-specific actions share
 * one format string per kind of action (disabled, stopped, unknown or snoozed), and
 * GetAvServiceName supplies the protection component's name for the placeholder. Ids that no case
 * handles are logged as errors.
 */
using System.ComponentModel.Composition;

using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Maps ErrorCode and ErrorPayload of anti virus program to localized strings.
    /// </summary>
    [Export(typeof(IErrorCodeLocalizedStringMapper))]
    public class ErrorCodeLocalizedStringMapper : IErrorCodeLocalizedStringMapper
    {
        /// <summary>
        /// The logger is created on first use and is only used in the two fallback branches.
        /// </summary>
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public string Localize(string serviceIdentifier, StatusData statusData)
        {
            var extendedStatusData = statusData as ExtendedStatusData;
            // Any other StatusData type, or null, produces an empty string.
            if (extendedStatusData != null)
            {
                // The numeric id is cast without a range check, so a value no case handles ends in
                // the default branch.
                return GetLocalizedAvErrorMessage((AvActionIds)extendedStatusData.StatusMessageId);
            }

            return string.Empty;
        }

        public string GetLocalizedAvErrorMessage(AvActionIds actionAvActionId)
        {
            switch (actionAvActionId)
            {
                // ActionUnkown yields an empty string without logging, unlike the default branch,
                // which logs and returns a generic text.
                case AvActionIds.ActionUnkown:
                    return string.Empty;
                case AvActionIds.SecureAction:
                    return ResourcesEvreBexServiceHost.AvActionComputerSecure;
                case AvActionIds.UpdateErrorAction:
                    return ResourcesEvreBexServiceHost.AvActionUpdateError;
                case AvActionIds.DisabledAction:
                case AvActionIds.WsDisabledAction:
                case AvActionIds.MailDisabledActions:
                case AvActionIds.FirewallDisabledAction:
                    // For example, WsDisabledAction formats AvActionServiceDisabled with the
                    // AvWebProtection name.
                    return string.Format(
                        ResourcesEvreBexServiceHost.AvActionServiceDisabled,
                        GetAvServiceName(actionAvActionId));
                case AvActionIds.ShutdownAction:
                case AvActionIds.WsShutdownAction:
                case AvActionIds.MailShutdownAction:
                case AvActionIds.FirewallShutdownAction:
                    return string.Format(
                        ResourcesEvreBexServiceHost.AvActionServiceStopped,
                        GetAvServiceName(actionAvActionId));
                case AvActionIds.UnknownAction:
                case AvActionIds.WsUnknownAction:
                case AvActionIds.MailUnknownAction:
                case AvActionIds.FirewallUnknownAction:
                    return string.Format(
                        ResourcesEvreBexServiceHost.AvActionServiceUnknown,
                        GetAvServiceName(actionAvActionId));
                case AvActionIds.LicenseErrorAction:
                    return ResourcesEvreBexServiceHost.AvActionLicenseError;
                case AvActionIds.MultipleServiceError:
                    return ResourcesEvreBexServiceHost.AvActionMultipleServiceError;
                case AvActionIds.AppInstallError:
                    return ResourcesEvreBexServiceHost.AvActionRestartRequired;
                case AvActionIds.LastEventOptionsAndChangelogUpdateMessage:
                    return ResourcesEvreBexServiceHost.AvLastEventUpdateAvailable;
                case AvActionIds.LastEventErrorOccurred:
                    return ResourcesEvreBexServiceHost.AvLastEventErrorOccurred;
                case AvActionIds.SnoozedAction:
                case AvActionIds.WsSnoozedAction:
                case AvActionIds.MailSnoozedActions:
                    return string.Format(
                        ResourcesEvreBexServiceHost.AvActionServiceSnoozed,
                        GetAvServiceName(actionAvActionId));
                // Unhandled ids are logged as errors and shown with the generic unknown-event text
                // instead of an empty string.
                default:
                    logger.Value.Error("Unknown Antivirus event: " + actionAvActionId);
                    return ResourcesEvreBexServiceHost.AvLastEventUnknown;
            }
        }

        /// <summary>
        /// Groups the action ids by protection component. Every id used in a formatted case above
        /// has to be listed here; an id missing from this switch would put an empty name into the
        /// formatted message and log an error.
        /// </summary>
        private string GetAvServiceName(AvActionIds actionAvActionId)
        {
            switch (actionAvActionId)
            {
                case AvActionIds.ShutdownAction:
                case AvActionIds.DisabledAction:
                case AvActionIds.UnknownAction:
                case AvActionIds.SnoozedAction:
                    return ResourcesEvreBexServiceHost.AvRealTimeProtection;
                case AvActionIds.WsShutdownAction:
                case AvActionIds.WsDisabledAction:
                case AvActionIds.WsUnknownAction:
                case AvActionIds.WsSnoozedAction:
                    return ResourcesEvreBexServiceHost.AvWebProtection;
                case AvActionIds.MailShutdownAction:
                case AvActionIds.MailDisabledActions:
                case AvActionIds.MailUnknownAction:
                case AvActionIds.MailSnoozedActions:
                    return ResourcesEvreBexServiceHost.AvMailProtection;
                case AvActionIds.FirewallShutdownAction:
                case AvActionIds.FirewallDisabledAction:
                case AvActionIds.FirewallUnknownAction:
                    return ResourcesEvreBexServiceHost.AvFireWall;
                // Returns an empty name, which the caller inserts into its format string
                // unchanged.
                default:
                    logger.Value.Error("Unknown Antivirus service: " + actionAvActionId);
                    return string.Empty;
            }
        }
    }
}
