using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector.Interface
{
	/// <summary>
	/// AV Antivirus general information data.
	/// </summary>
	[DataContract]
	public class AvGeneralInfoData : System.ICloneable
	{
		/// <summary>
		/// Stored in place of a missing version or date, so these fields are never null after a
		/// mapper update.
		/// </summary>
		public const string UnknownString = "Unknown";

		/// <summary>
		/// Default constructor for JSON deserialization
		/// </summary>
		public AvGeneralInfoData()
		{

		}

		/// <summary>
		/// The record the status reporter (098) reads from the plug-ins; like the older copy's constructor, a missing
		/// general info gives "Unknown" texts, and dates go out as Unix times.
		/// </summary>
		public AvGeneralInfoData(AVGeneralInfo generalInfo, LicenseType licenseType, int productId, string serialNumber, System.DateTime licenseExpirationDate, System.DateTime? lastUpdateDate)
		{
			VDFLastUpdate = generalInfo == null ? UnknownString : AvStatusConverter.UnixTimeFromDateTime(generalInfo.VDFLastUpdate).ToString();
			VDFVersion = generalInfo?.VDFVersion ?? UnknownString;
			ProductVersion = generalInfo?.ProductVersion ?? UnknownString;
			LicenseType = licenseType;
			ProductId = productId;
			SerialNumber = serialNumber;
			LicenseExpirationDate = AvStatusConverter.UnixTimeFromDateTime(licenseExpirationDate) ?? 0;
			LastUpdateDate = AvStatusConverter.UnixTimeFromDateTime(lastUpdateDate)?.ToString() ?? UnknownString;
		}


		/// <summary>
		/// Vdf file last update date.
		/// </summary>
		[DataMember(Name = "vdate")]
		public string VDFLastUpdate { get; set; }

		/// <summary>
		/// Vdf version number.
		/// </summary>
		[DataMember(Name = "vver")]
		public string VDFVersion { get; set; }

		/// <summary>
		/// License type; <see cref="LicenseType"/>.
		/// </summary>
		[DataMember(Name = "lictype")]
		public LicenseType LicenseType { get; set; }

		/// <summary>
		/// Product version.
		/// </summary>
		[DataMember(Name = "pver")]
		public string ProductVersion { get; set; }

		/// <summary>
		/// Product Identifier.
		/// </summary>
		[DataMember(Name = "prodid")]
		public int ProductId { get; set; }

		/// <summary>
		/// Product serial number.
		/// </summary>
		[DataMember(Name = "serno")]
		public string SerialNumber { get; set; }

		/// <summary>
		/// License expiration date.
		/// </summary>
		[DataMember(Name = "expdate")]
		public long LicenseExpirationDate { get; set; }

		/// <summary>
		/// Last update date.
		/// </summary>
		[DataMember(Name = "upddate")]
		public string LastUpdateDate { get; set; }

		/// <summary>
		/// Clones the current object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Lists every data member by hand; a new member left out here is silently reset in
			// clones.
			return new AvGeneralInfoData
			{
				VDFLastUpdate = this.VDFLastUpdate,
				LicenseType = this.LicenseType,
				ProductVersion = this.ProductVersion,
				LicenseExpirationDate = this.LicenseExpirationDate,
				LastUpdateDate = this.LastUpdateDate,
				SerialNumber = this.SerialNumber,
				ProductId = this.ProductId,
				VDFVersion = this.VDFVersion
			};
		}

		/// <summary>
		/// Updates the dalrotia general info data and returns true if the data was changed.
		/// </summary>
		public bool Update(string productVersion,
			string serialNumber,
			long licenseExpirationDate,
			int avProductId,
			string lastUpdateDate,
			LicenseType licenseType,
			string vdfDate
			)
		{
			// Compared before assigning so the result reflects the old values; string comparison
			// is ordinal, and null equals only null.
			var ret = (ProductVersion != productVersion ||
				SerialNumber != serialNumber ||
				LicenseExpirationDate != licenseExpirationDate ||
				ProductId != avProductId ||
				LastUpdateDate != lastUpdateDate ||
				LicenseType != licenseType ||
				VDFLastUpdate != vdfDate);

			// Every field is overwritten even when unchanged, so callers may use the return value
			// only as a change signal.
			ProductVersion = productVersion;
			SerialNumber = serialNumber;
			LicenseExpirationDate = licenseExpirationDate;
			ProductId = avProductId;
			LastUpdateDate = lastUpdateDate;
			LicenseType = licenseType;
			VDFLastUpdate = vdfDate;

			return ret;
		}
	}
}
