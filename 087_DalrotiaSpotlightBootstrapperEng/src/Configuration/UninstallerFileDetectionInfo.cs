using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Detection info to check for the existence of a file.
	/// </summary>
	public class UninstallerFileDetectionInfo : DetectionInfo
	{
		/// <summary>
		/// Creates a new instance of <see cref="UninstallerFileDetectionInfo"/>.
		/// </summary>
		/// <param name="uninstallerFilePath">The path of the installed uninstaller.</param>
		public UninstallerFileDetectionInfo(string uninstallerFilePath)
		{
			// Whitespace-only paths are rejected as well as null and empty ones, so a detection
			// never probes a blank file name.
			UninstallerFilePath = Guard.NotNullOrWhitespace(uninstallerFilePath, nameof(uninstallerFilePath));
		}

		/// <summary>
		/// The path of the uninstaller.
		/// </summary>
		public string UninstallerFilePath { get; }
	}
}
