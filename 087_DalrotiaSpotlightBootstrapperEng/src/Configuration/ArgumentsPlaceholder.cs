namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Placeholders that can be used inside installer and uninstaller arguments.
	/// </summary>
	public static class ArgumentsPlaceholder
	{
		/// <summary>
		/// Replaced with the path of the package.
		/// </summary>
		public const string PackagePath = "{packagePath}";

		/// <summary>
		/// Replaced with the path of the log file.
		/// </summary>
		public const string LogPath = "{logPath}";
	}
}
