using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
	/// <summary>
	/// Command to open a webresource.
	/// </summary>
	public class OpenWebResourceMessageCommand
	{
		/// <summary>
		/// Create new OpenWebResourceMessageCommand with serviceId and section.
		/// </summary>
		/// <param name="serviceId">The external service id.</param>
		/// <param name="section">The service section.</param>
		public OpenWebResourceMessageCommand(string serviceId, string section)
		{
			// Values are stored as given with no null or empty check, so a null id or section is
			// serialized as is.
			this.ServiceId = serviceId;
			this.Section = section;
		}

		/// <summary>
		/// Gets or sets the external service id.
		/// </summary>
		[DataMember(Name = "serviceId")]
		public string ServiceId { get; set; }

		/// <summary>
		/// Gets or sets the service web section.
		/// </summary>
		[DataMember(Name = "section")]
		public string Section { get; set; }
	}
}
