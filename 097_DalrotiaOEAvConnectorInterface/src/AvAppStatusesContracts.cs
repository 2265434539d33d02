// The contract the AV app-statuses repository (098 src/Acp/AvAppStatusesRepository.cs) exports, and the
// two converters it calls that AvStatusConverter lacked (first commit lacks them); only the called members.
using System;
using System.Globalization;
using Dalrotia.Acp;

namespace Dalrotia.OE.AvConnector.Interface.Acp
{
    /// <summary>The AV /app-statuses repository: started and stopped by the host's substitute provider, disposed with it.</summary>
    public interface IAvAppStatusesRepository : IStartStopable, IDisposable
    {
    }
}

namespace Dalrotia.OE.AvConnector.Interface
{
    public static partial class AvStatusConverter
    {
        /// <summary>
        /// The UTC date of Unix seconds given as a number or its text (AvGeneralInfoData keeps dates as both);
        /// null for "Unknown" or 0, which the status data write when a date is missing (UnixTimeFromDateTime's inverse).
        /// </summary>
        public static DateTime? DateTimeFromUnixTime(object unixTime)
        {
            long seconds;
            if (!long.TryParse(Convert.ToString(unixTime, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) || seconds <= 0)
                return null;

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
        }

        /// <summary>The AV's text of a licence type, as GetLicenseTypeFromString reads it back ("eval", "full"; anything else is invalid).</summary>
        public static string GetLicenseTypeString(LicenseType licenseType)
        {
            switch (licenseType)
            {
                case LicenseType.Eval:
                    return "eval";
                case LicenseType.Valid:
                    return "full";
                default:
                    return "invalid";
            }
        }
    }
}
