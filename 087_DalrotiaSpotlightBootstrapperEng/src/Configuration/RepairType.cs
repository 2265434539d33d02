using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// The steps performed when repairing a package.
	/// </summary>
	[Flags]
	public enum RepairType
	{
		/// <summary>
		/// The values are flags, so UninstallThenInstall equals Uninstall | Install (1 | 2 = 3) and
		/// HasFlag checks work on it.
		/// </summary>
		Skip = 0,
		Uninstall = 1,
		Install = 2,
		UninstallThenInstall = 3,
		None = Skip,
		Available = Skip,
		Modify = Install,
		ConfigureAntivirus = Install,
		Reinstall = UninstallThenInstall,
		Full = UninstallThenInstall
	}
}
