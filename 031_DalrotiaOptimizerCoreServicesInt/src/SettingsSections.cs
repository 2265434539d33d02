/*
 * Names the settings sections as string constants, one per area of the program.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public static class SettingsSections
	{
		public const string Scanner            = "Scanner";
		public const string BootOptimizer      = "BootOptimizer";
		public const string General            = "General";
		public const string Telemetry          = "Telemetry";
		public const string Scheduler          = "Scheduler";
		public const string SystemCare         = "SystemCare";
		public const string Defragmenter       = "Defragmenter";
		public const string UserInterface      = "UserInterface";
		public const string Tools              = "Tools";
		public const string MyA                = "MyA";
		public const string DesktopCleaner     = "DesktopCleaner";
		/// <summary>
		/// Unlike the other section names, this value contains a space. Code should refer to the
		/// constant rather than retype the string, because a version without the space is a
		/// different section name.
		/// </summary>
		public const string PowerProfiles      = "Power Profiles";
		public const string DiskOptimizer      = "DiskOptimizer";
		public const string DiskTools          = "DiskTools";
	}
}
