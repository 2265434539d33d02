namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Installer types that are supported
	/// </summary>
	public enum InstallerType
	{
		/// <summary>
		/// Installer is a native executable installer
		/// </summary>
		Exe,

		/// <summary>
		/// Installer is a self-extracting WinRAR archive
		/// </summary>
		SelfExtractingWinRar,

		/// <summary>
		/// Installer is Msi type
		/// </summary>
		Msi,
		Default,
		Inno,
		InnoSetup,
		Innosetup,
		Native,
		Net,
		Nsis,
		Self,
		WebView2,
	}
}
