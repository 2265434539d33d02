using System;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
	/// <summary>
	/// Bit flags, so one mask can select several modules; Any sets every bit.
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
		Any = uint.MaxValue
	}

	public enum AppStartPage
	{
		None = 0
	}
}
