/*
 * Shared constants for the application: product identifiers, executable names, window message
 * numbers, registry root values and data folders under the common application data directory.
 * ProductRegKey is set in the static constructor, from whether the operating system is 64-bit.
 */
using System;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class GlobalDefinitions
    {
        public const string AppName = "Dalrotia Game Booster";
        public const string AnonymousUserConst = "ANONYMOUS_USER";
        public const string AppFreeId = "agb01";
        public const string AppProId = "agb02";

        public const string MainUiExe = "Dalrotia.GameBooster.UI.Application.exe";
        
        public const string LoggingSettings = @"Software\Dalrotia\GameBooster\Logging";
        /// <summary>
        /// Both folder paths end with a backslash, so callers such as ErrorReport.Save append file
        /// names by plain concatenation.
        /// </summary>
        public static readonly string LoggingDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\GameBooster\Logs\";
        public static readonly string ErrorReportsDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\GameBooster\Errors\";

        public const int WM_CLOSE = 0x0010;
        public const int WM_QUERYENDSESSION = 0x0011;
        public const int WM_ENDSESSION = 0x0016;
        public const int WM_COPYDATA = 0x0004A;
        /// <summary>
        /// WM_USER (0x0400) plus one, a message number for private use between the application's
        /// own windows.
        /// </summary>
        public const int WM_OPEN_UI = 0x0400 + 1;
        public const int WM_GETMINMAXINFO = 0x0024;

        /// <summary>
        /// Predefined registry root handle values; GlobalFunctions maps root names to them in
        /// StringToKeyRoot and maps them back to RegistryKey objects in UintToRegistryKey.
        /// </summary>
        public const uint HKEY_CLASSES_ROOT = 0x80000000;
        public const uint HKEY_CURRENT_USER = 0x80000001;
        public const uint HKEY_LOCAL_MACHINE = 0x80000002;
        public const uint HKEY_USERS = 0x80000003;
        public const uint HKEY_PERFORMANCE_DATA = 0x80000004;
        public const uint HKEY_CURRENT_CONFIG = 0x80000005;
        public const uint HKEY_DYN_DATA = 0x80000006;

        // icon code for system font
        public const string IconInformation = "\uE009";
        public const string IconPencil = "\uE022";
        public const string IconCheckMark = "\uE021";
        public const string IconWarning = "\uE025";
        public const string IconWaiting = "\uE038";
        public const string IconStar = "★";
        public const string IconWorld = "\uE031";
        public const string IconHdd = "\uE058";
        public const string IconSsd = "\uE057";


        /// <summary>
        /// A named mutex's name is shared by every process on the session, so this exact string
        /// must match in all programs that use it.
        /// </summary>
        public const string SetupMutexName = "GAMEBOOSTER-39FBE3AF-0F09-4D8A-A450-F6ABE0577BB4";

        /// <summary>
        /// Readonly and set in the static constructor, so it is fixed before any other member of
        /// this class is first used.
        /// </summary>
        public static readonly string ProductRegKey;

        public const string ErrorReporterExe = "Dalrotia.GameBooster.Core.ErrorReporter.exe";
        public const string ProcessStarterExe = "Dalrotia.GameBooster.ProcessStarter.exe";
        public const int DefaultPercentMinFreeRam = 20;

        /// <summary>
        /// On 64-bit Windows the key points into Wow6432Node, the 32-bit view of HKLM\SOFTWARE. The
        /// result is "HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Dalrotia\GameBooster".
        /// </summary>
        static GlobalDefinitions()
        {
            string node = "";
            if (Environment.Is64BitOperatingSystem)
            {
                node = @"\Wow6432Node";
            }
            ProductRegKey = String.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE{0}\Dalrotia\GameBooster", node);
        }
    }
}
