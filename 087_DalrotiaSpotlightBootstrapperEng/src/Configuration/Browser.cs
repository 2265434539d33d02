namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Supported browsers.
	/// </summary>
	public enum Browser
	{
		/// <summary>
		/// Zero is kept for an unset or unrecognised browser, so a default value never selects a
		/// real browser.
		/// </summary>
		Unknown = 0,
		Chrome = 1,
		Edge = 2
	}
}
