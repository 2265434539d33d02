/*
 * Defines the three message types for starting a trial scan and its success and error replies, and
 * binds each to a Message<T> payload type through a descriptor list built on first use. The
 * payload classes are data contracts whose DataMember names set the camel-case keys used when
 * serialized. The start request carries a url and a parameters string, and both replies carry
 * device and partner ids.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack.Text;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.SpeedupConnector.Interface
{
    public static class SpeedupTrialScanMessages
    {
        public const string SpeedupTrialScanStart = "SVC.SPEEDUP.TRIAL_SCAN.START";
        public const string SpeedupTrialScanStartSuccess = "SVC.SPEEDUP.TRIAL_SCAN.START.SUCCESS";
        public const string SpeedupTrialScanStartError = "SVC.SPEEDUP.TRIAL_SCAN.START.ERROR";

        private static List<MessageDescriptor> messageDescriptors;

        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // Built once on first read and kept in the field, so reads after that return the
                // same list.
                if (messageDescriptors == null)
                {
                    messageDescriptors = new List<MessageDescriptor>()
                    {
                        new MessageDescriptor(SpeedupTrialScanStart, typeof(Message<SpeedupTrialScanStartPayload>)),
                        new MessageDescriptor(SpeedupTrialScanStartSuccess, typeof(Message<SpeedupTrialScanStartSuccessPayload>)),
                        new MessageDescriptor(SpeedupTrialScanStartError , typeof(Message<SpeedupTrialScanStartErrorPayload>))
                    };
                }

                return messageDescriptors;
            }
        }
    }

    [DataContract]
	public class SpeedupTrialScanStartErrorPayload
	{
		[DataMember (Name="deviceId")]
		public string DeviceId { get; set; }

		[DataMember (Name="details")]
		public string Details { get; set; }

		/// <summary>
		/// The error code is kept as a string, not a number.
		/// </summary>
		[DataMember (Name="code")]
		public string Code { get; set; }
		
		[DataMember (Name="partnerId")]
		public string PartnerId { get; set; }
	}

	[DataContract]
	public class SpeedupTrialScanStartPayload
	{
		[DataMember (Name="url")]
		public string Url { get; set; }

		/// <summary>
		/// Parameters arrive as one string, not as a key-value collection.
		/// </summary>
		[DataMember (Name="parameters")]
		public string Parameters { get; set; }	
	}

	[DataContract]
	public class SpeedupTrialScanStartSuccessPayload
	{
		[DataMember (Name="deviceId")]
		public string DeviceId { get; set; }

		/// <summary>
		/// A ServiceStack JsonObject holds the trial data without a fixed typed shape.
		/// </summary>
		[DataMember (Name="speedupTrial")]
		public JsonObject SpeedupTrial { get; set; }

		[DataMember (Name="partnerId")]
		public string PartnerId { get; set; }
	}
}
