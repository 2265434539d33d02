/*
 * Three-state connectivity value; Unknown is the zero member and so the default for an unset
 * status.
 */
namespace Dalrotia.Core.Networking {
	public enum InternetConnectionStatus {
		Unknown,
		Disconnected,
		Connected
	}
}
