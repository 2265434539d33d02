/*
 * Names the open-web-resource service command and its replies, and pairs the command with the
 * message type that carries it.
 */
namespace Dalrotia.OE.WinCore.Interface
{
	public class ServiceRequests
	{
		public const string OpenWebResource = "SVC.EXTERNAL.OPENWEBRESOURCE";
		/// <summary>
		/// Reply names append a suffix to the command name.
		/// </summary>
		public const string OpenWebResourceSuccess = OpenWebResource + ".SUCCESS";
		public const string OpenWebResourceError = OpenWebResource + ".ERROR";

		public static MessageDescriptor OpenWebResourceDescriptor
		{
			get
			{
				// Builds a new descriptor on every read.
				return new MessageDescriptor(OpenWebResource, typeof(Message<OpenWebResourceMessageCommand>));
			}
		}
	}
}
