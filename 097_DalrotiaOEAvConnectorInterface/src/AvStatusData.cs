using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector.Interface
{
	/// <summary>
	/// Dalrotia status data
	/// </summary>
	[DataContract]
	public class AvStatusData : System.ICloneable
	{	/// <summary>
		/// Default constructor for json serialization
		/// </summary>
		public AvStatusData()
		{

		}

		/// <summary>
		/// Argument order differs from the property assignment order; pass by position carefully.
		/// </summary>
		public AvStatusData(
			AvLastScanResultData lastScanResult, 
			AvServicesStatusData servicesStatusData, 
			AvGeneralInfoData generalInfoData, 
			AvConfigData configData)
		{
			LastScanResult = lastScanResult;
			GeneralInfoData = generalInfoData;
			Services = servicesStatusData;
		    ConfigData = configData;
		}

		/// <summary>
		/// Last scan result.
		/// </summary>
		[DataMember(Name = "lscan")]
		public AvLastScanResultData LastScanResult { get; set; }

		/// <summary>
		/// Services status data.
		/// </summary>
		[DataMember(Name = "svc")]
		public AvServicesStatusData Services { get; set; }

		/// <summary>
		/// General info data.
		/// </summary>
		[DataMember(Name = "about")]
		public AvGeneralInfoData GeneralInfoData { get; set; }

		/// <summary>
		/// Dalrotia configuration data.
		/// </summary>
		[DataMember(Name = "config")]
		public AvConfigData ConfigData { get; set; }

		/// <summary>
		/// Clones the current object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Deep copy; throws if any of the four sections is null, which the default constructor
			// leaves them.
			return new AvStatusData(LastScanResult.Clone() as AvLastScanResultData,
				Services.Clone() as AvServicesStatusData,
				GeneralInfoData.Clone() as AvGeneralInfoData,
				ConfigData.Clone() as AvConfigData);
		}
	}
}
