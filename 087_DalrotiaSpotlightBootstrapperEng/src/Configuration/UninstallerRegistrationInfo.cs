namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Contains information required to register the uninstaller.
	/// </summary>
	public class UninstallerRegistrationInfo
	{
		/// <summary>
		/// Optional. Name of the application. If null the product name is used.
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Optional. The relative path (relative to display version) to the icon on disk.
		/// </summary>
		public string DisplayIcon { get; set; }

		/// <summary>
		/// Optional. The publisher of the app. If null the product manufacturer is used.
		/// </summary>
		public string Publisher { get; set; }

		/// <summary>
		/// Required. The command used to launch the uninstaller.
		/// </summary>
		public string UninstallString { get; set; }

		/// <summary>
		/// Optional. The path of the updater.
		/// </summary>
		public string ModifyPath { get; set; }
	}
}
