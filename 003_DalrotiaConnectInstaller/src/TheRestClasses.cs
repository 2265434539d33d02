using CoreFoundation;
using Foundation;

namespace Dalrotia.Connect.Installer
{
	/// <summary>
	/// The integer value is sent as the message port message id, so member order must match between
	/// sender and receiver.
	/// </summary>
	public enum AppInstallerMessageType
	{
		ProcessStart,
		InstallerOutput,
		ProcessExited
	}

	/// <summary>
	/// LicenseType enum represents 2 types of Licenses for products: Free and Paid.
	/// </summary>
	public enum LicenseType
	{
		Free,
		Paid
	}
}
