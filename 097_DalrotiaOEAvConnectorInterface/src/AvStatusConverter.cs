using System;
using System.Globalization;
using Dalrotia.Acp.Resources.Antivirus;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;
using ServiceStack.Text;

namespace Dalrotia.OE.AvConnector.Interface
{
    /// <summary>
    /// A collection of methods used to convert various Dalrotia data types to one another.
    /// </summary>
    public static partial class AvStatusConverter
    {
        /// <summary>
        /// Returns a unix time from the specified DateTime value.
        /// </summary>
        public static string UnixTimeStampToWinAvTimeStamp(object unixTimeStamp)
        {
            // The event database keeps dates as Unix seconds; events carry them as UTC text.
            var seconds = Convert.ToDouble(unixTimeStamp, CultureInfo.InvariantCulture);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns a unix time from the specified DateTime value.
        /// </summary>
        public static long? UnixTimeFromDateTime(DateTime? dateTime)
        {
            // Null input yields null so callers can choose their own fallback, for example 0 or
            // "Unknown".
            if (!dateTime.HasValue)
                return null;

            // Whole seconds since 1970-01-01 UTC, via the ServiceStack.Text extension.
            return dateTime.Value.ToUnixTime();
        }

        /// <summary>
        /// Returns a nullable DateTime instance from the given Dalrotia string.
        /// </summary>
        public static DateTime? DateTimeFromAvDate(string avDate)
        {
            DateTime dateTime;
            // Requires exactly this pattern with no fraction or zone; a string without a zone is
            // taken as UTC, and unparsable text gives null instead of throwing.
            if (avDate != null && DateTime.TryParseExact(avDate, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                out dateTime))
                return dateTime;

            return null;
        }

        /// <summary>
        /// Returns an Dalrotia formatted string from a given DateTime.
        /// </summary>
        public static string AvDateFromDateTime(DateTime? dateTime)
        {
            if (!dateTime.HasValue)
                return null;

            // Invariant culture keeps the separators fixed regardless of the user's locale.
            return dateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns LicenseType based on the given Dalrotia string.
        /// </summary>
        public static LicenseType GetLicenseTypeFromString(string licenseType)
        {
            // Matching is exact and case-sensitive; null, empty or any other text maps to Invalid.
            if (licenseType == "eval")
                return LicenseType.Eval;

            if (licenseType == "full")
                return LicenseType.Valid;

            return LicenseType.Invalid;
        }

        /// <summary>
        /// Returns ModuleStatus based on the given Dalrotia string.
        /// </summary>
        public static AvModuleStatus GetModuleStatusFromString(string status)
        {
            switch (status)
            {
                // Values are case-sensitive; anything unlisted, including null, becomes Unknown.
                case "enabled":
                    return AvModuleStatus.Active;
                case "disabled":
                // A snoozed module is reported the same as a disabled one.
                case "snoozed":
                    return AvModuleStatus.NotActive;
                case "not_installed":
                    return AvModuleStatus.NotInstalled;
                case "stopped":
                    return AvModuleStatus.Stopped;
                default:
                    return AvModuleStatus.Unknown;
            }
        }

        /// <summary>
        /// Returns service model status based on the given av status string.
        /// </summary>
        public static Status GetServiceModelStatusFromString(string status)
        {
            switch (status)
            {
                // Renewal suggestions, license exchange and updating are treated as healthy
                // states.
                case "ok":
                    return Status.Valid;
                case "action_required":
                    return Status.ActionRequired;
                case "restart_required":
                    return Status.RebootRequired;
                case "suggest_license_renew":
                    return Status.Valid;
                case "license_exchange":
                    return Status.Valid;
                case "updating":
                    return Status.Valid;
                default:
                    return Status.Unknown;
            }
        }

        /// <summary>
        /// Returns system tray status as an integer based on the state of the given app state model.
        /// </summary>
        public static int GetSystrayStatus(AppStateModel avAppState)
        {
            // Only the exact string "ok" opens the umbrella; every other value, including null,
            // closes it. A null model throws.
            return avAppState.SystrayState == "ok" ? (int) SystrayStatus.UmbrellaOpen : (int) SystrayStatus.UmbrellaClosed;
        }
    }
}
