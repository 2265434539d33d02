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
	}
}
