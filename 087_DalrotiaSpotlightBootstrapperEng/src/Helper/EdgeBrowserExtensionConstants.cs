namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Registry settings used to register an Edge extension.
	/// </summary>
	public static class EdgeBrowserExtensionConstants
	{
		/// <summary>
		/// The extension id is appended to this path, which is why it ends with a separator.
		/// </summary>
		public const string RegistryKeyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Edge\\Extensions\\";

		public const string UpdateUrlValueName = "update_url";

		/// <summary>
		/// Edge reads this update URL to fetch the extension from its add-ons store.
		/// </summary>
		public const string UpdateUrlValue = "https://edge.microsoft.com/extensionwebstorebase/v1/crx";
	}
}
