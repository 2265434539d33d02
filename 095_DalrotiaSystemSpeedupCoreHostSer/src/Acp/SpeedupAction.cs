using System.Runtime.Serialization;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Acp
{
	/// <summary>
	/// A speedup action that can be invoked from outside the service. E.g. by clicking the SIL SpeedupAppicon
	/// </summary>
	[DataContract(Name = "speedupaction")]
	public class SpeedupAction
	{
		/// <summary>
		/// The command to issue to the speedup service
		/// </summary>
		[DataMember(Name = "command")]
		public string Command { get; set; }

		/// <summary>
		/// The id of the action
		/// </summary>
		[DataMember(Name = "id")]
		public string Id { get; internal set; }
	}
}
