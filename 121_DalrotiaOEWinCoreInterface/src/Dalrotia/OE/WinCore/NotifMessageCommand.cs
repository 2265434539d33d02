using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore {
	[DataContract]
	public class NotifMessageCommand : NotifCommandBase {
		/// <summary>
		/// Always passes 0 and "overwrite" to the base; only the HTML message varies.
		/// </summary>
		public NotifMessageCommand(string htmlMessage) : base(htmlMessage, 0, "overwrite") {
		}

		// Members the UI core's HTML notifications (023's HtmlNotificationParameterFactory) read that the class lacked.
		[DataMember] public int DelayInSeconds { get; set; }
		[DataMember] public string TemplateUri { get; set; }
		[DataMember] public System.Collections.Generic.Dictionary<string, string> Parameters { get; set; }
		[DataMember] public string Icon { get; set; }
		[DataMember] public string Action { get; set; }
	}
}
