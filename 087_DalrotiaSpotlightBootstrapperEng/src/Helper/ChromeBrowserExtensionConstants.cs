namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Registry settings used to register a Chrome extension.
	/// </summary>
	public static class ChromeBrowserExtensionConstants
	{
		/// <summary>
		/// The extension id is appended to this path, which is why it ends with a separator.
		/// </summary>
		public const string RegistryKeyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Google\\Chrome\\Extensions\\";

		/// <summary>
		/// The value name under each extension key that holds the update URL.
		/// </summary>
		public const string UpdateUrlValueName = "update_url";

		/// <summary>
		/// Chrome reads this update URL to fetch the extension from its store.
		/// </summary>
		public const string UpdateUrlValue = "https://clients2.google.com/service/update2/crx";
	}
}
