/*
 * Defines the three message names for starting a speedup trial scan: the request, its success
 * reply and its error reply. Each name is mapped to a Message type that wraps its payload class,
 * through a descriptor list that is built when first read. The payload classes are data contracts,
 * and each property serializes under the lowercase name given in its DataMember attribute.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;


namespace Dalrotia.OE.ServiceHost.Speedup
{
	public static class SpeedupTrialScanMessages 
	{
		/// <summary>
		/// The success and error names extend this request name with a .SUCCESS or .ERROR suffix.
		/// </summary>
		public const string SpeedupTrialScanStart = "SVC.SPEEDUP.TRIAL_SCAN.START";
		public const string SpeedupTrialScanStartSuccess = "SVC.SPEEDUP.TRIAL_SCAN.START.SUCCESS";
		public const string SpeedupTrialScanStartError = "SVC.SPEEDUP.TRIAL_SCAN.START.ERROR";


		private static List<MessageDescriptor> messageDescriptors;

		public static List<MessageDescriptor> MessageDescriptors
		{
			get
			{
				// The list is created on the first read and stored in the field, so later reads
				// return that stored instance.
				return messageDescriptors ?? (messageDescriptors = new List<MessageDescriptor>
				{
					new MessageDescriptor(SpeedupTrialScanStart, typeof(Message<SpeedupTrialScanStartPayload>)),
					new MessageDescriptor(SpeedupTrialScanStartSuccess, typeof(Message<SpeedupTrialScanStartSuccessPayload>)),
					new MessageDescriptor(SpeedupTrialScanStartError, typeof(Message<SpeedupTrialScanStartErrorPayload>)),
				});
			}
		}
	}

	[DataContract]
	public class SpeedupTrialScanStartPayload
	{
		[DataMember(Name = "url")]
		public string Url { get; set; }
		[DataMember(Name = "parameters")]
		public string Parameters { get; set; }
	}
	[DataContract]
	public class SpeedupTrialScanStartSuccessPayload
	{
		[DataMember(Name = "deviceId")]
		public string DeviceId { get; set; }
		[DataMember(Name = "speedupTrial")]
		public JsonObject SpeedupTrial { get; set; }
		[DataMember(Name = "partnerId")]
		public string PartnerId { get; set; }
	}
	[DataContract]
	public class SpeedupTrialScanStartErrorPayload
	{
		[DataMember(Name = "deviceId")]
		public string DeviceId { get; set; }
		[DataMember(Name = "details")]
		public string Details { get; set; }
		[DataMember(Name = "code")]
		public string Code { get; set; }
		[DataMember(Name = "partnerId")]
		public string PartnerId { get; set; }
	}
}
