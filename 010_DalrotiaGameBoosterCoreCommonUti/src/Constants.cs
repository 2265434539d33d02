/*
 * Defines the flag set that tags log output by module, a short module list for RAM-disk logging,
 * and a start-page enum whose only member is None.
 */
using System;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
	/// <summary>
	/// Backed by uint because CORE_ERRORREPORTER uses the top bit, 0x80000000, which is beyond the
	/// range of int.
	/// </summary>
	[Flags]
	public enum LogModule : uint
	{
		General = 1,
		Startup = 2,
		Communication = 4,
		Mixpanel = 8,
		License = 0x100,
		Sentry = 0x200,
		Unity = 0x400,
		Settings = 0x800,
		PowerModes = 0x1000,
		WinServices = 0x80,
		Service = 0x8000,
		Application = 0x4000,
		Thread = 0x10000,
		XmlParsing = 0x20000,
		Defrag = 0x20000,
		// The modules the GameBooster callers name.
		Core = 0x40000,
		GameBoosterCore = 0x80000,
		GbCore = 0x100000,
		DalrotiaGameBooster = 0x200000,
		DefragEngine = 0x400000,
		Failsafe = 0x800000,
		GUI = 0x1000000,
		Games = 0x2000000,
		Licensing = 0x4000000,
		Server = 0x8000000,
		ServiceHost = 0x10000000,
		View = 0x20000000,
		CORE_SERVICE = 0x40000000,
		CORE_ERRORREPORTER = 0x80000000,
		CORE_ERRORREPORTER_MAIN = CORE_ERRORREPORTER,
		CORE_ASSEMBLY_VERIFIER = Application,
		/// <summary>
		/// All 32 bits are set, so masking any module value with Any leaves it unchanged.
		/// </summary>
		Any = uint.MaxValue
	}

	// The module names 012's RAM-disk service logs under.
	public enum LogModules
	{
		RamDisk,
		Games
	}

	public enum AppStartPage
	{
		None = 0
	}
}
