using Dalrotia.Acp.Resources.Antivirus;

namespace Dalrotia.OE.AvConnector.Interface
{
    /// <summary>
    /// Maps engine models onto the connector's data objects, returning whether anything changed so
    /// callers can skip unneeded notifications.
    /// </summary>
    public static class AvStatusMapper
	{
        /// <summary>
        /// Updates modules and returns true if the module data was changed.
        /// </summary>
        public static bool UpdateModules(AvServicesStatusData dest, ModulesModel source)
		{
			// Statuses are converted to ints before Update, matching the integer members.
			var guardStatus = (int)AvStatusConverter.GetModuleStatusFromString(source.Guard);
			var mailguardStatus = (int)AvStatusConverter.GetModuleStatusFromString(source.MailGuard);
			var webguardStatus = (int)AvStatusConverter.GetModuleStatusFromString(source.WebGuard);
			var firewallStatus = (int)AvStatusConverter.GetModuleStatusFromString(source.Firewall);

			return dest.Update(guardStatus, mailguardStatus, webguardStatus, firewallStatus);
		}

        /// <summary>
        /// Updates last scan section and returns true if the last scan data was changed.
        /// </summary>
        public static bool UpdateLastScan(AvLastScanResultData dest, LastScanSection source)
		{
			// A missing scan date becomes 0, the Unix epoch, rather than null.
			long unixTimeNow = AvStatusConverter.UnixTimeFromDateTime(source.Date) ?? 0;

			// Throws if source.Result or dest.ScanResult is null.
			return dest.Update(unixTimeNow, source.Result.Errors, source.Result.Files, source.Result.Folders, source.Result.Malware);
		}

        /// <summary>
        /// Updates general info and returns true if the last scan data was changed.
        /// </summary>
        public static bool UpdateGeneralInfo(AvGeneralInfoData dest, AboutModel source)
		{
			string productVersion = source.Version ?? AvGeneralInfoData.UnknownString;
			// A missing expiration becomes 0, unlike the string dates, which become "Unknown".
			long licenseExpirationDate = AvStatusConverter.UnixTimeFromDateTime(source.LicenseExpirationDate) ?? 0;
			// The dates are stored as Unix seconds in string form, for example "1700000000", or
			// "Unknown" when missing.
			string vdfDate = AvStatusConverter.UnixTimeFromDateTime(source.VdfDate)?.ToString() ?? AvGeneralInfoData.UnknownString;
			string lastUpdateDate = AvStatusConverter.UnixTimeFromDateTime(source.LastUpdate)?.ToString() ?? AvGeneralInfoData.UnknownString;
			LicenseType licenseType = AvStatusConverter.GetLicenseTypeFromString(source.LicenseType);

			// VDFVersion is not part of this update and keeps its prior value.
			return dest.Update(productVersion, source.LicenseSerial, licenseExpirationDate, source.ProductId, lastUpdateDate, licenseType, vdfDate);
		}
	}
}
