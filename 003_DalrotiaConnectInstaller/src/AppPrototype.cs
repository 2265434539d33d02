namespace Dalrotia.Connect.Installer
{
	/// <summary>
	/// Components that can be installed by DalrotiaSetup
	/// </summary>
	public enum AppPrototype
	{
		/// <summary>
		/// The names are used as resource key prefixes, "&lt;name&gt;MarketingText", in AppInfo.
		/// </summary>
		Antivirus,
		Vpn
	}
}
