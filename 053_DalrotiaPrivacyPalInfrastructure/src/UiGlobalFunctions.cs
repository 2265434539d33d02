// The Core.CommonUtils helpers that PrivacyPal's UI, app and popup call (missing from the first commit),
// written from their callers: start pages, the last app start the re-engagement popup counts from, culture, message box.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.Core.CommonUtils
{
    /// <summary>The page the main UI opens on, named on its command line as "-Page".</summary>
    public enum AppStartPage { None = 0, DashBoard, FileShredderMain, Settings, About }

    public static partial class GlobalFunctions
    {
        private const string LastAppStartValue = "LastAppStart";

        /// <summary>"-DashBoard" gives DashBoard; anything unknown gives None.</summary>
        public static AppStartPage ParamToAppStartPage(string param) =>
            Enum.TryParse((param ?? string.Empty).TrimStart('-', '/'), true, out AppStartPage page) ? page : AppStartPage.None;

        /// <summary>Records now as the last start of the main UI (HKLM\Software\Dalrotia\PrivacyPal, LastAppStart).</summary>
        public static void UpdateLastAppStart()
        {
            try { Registry.SetValue(GlobalDefinitions.ProductRegKey, LastAppStartValue, DateTime.Now.ToBinary().ToString(CultureInfo.InvariantCulture), RegistryValueKind.String); }
            catch (Exception ex) { Log.Error(LogModule.Common, "UpdateLastAppStart: " + ex.Message); }
        }

        /// <summary>The last recorded start of the main UI; DateTime.MinValue when none was recorded.</summary>
        public static DateTime GetLastAppStart()
        {
            try
            {
                long binary;
                if (long.TryParse(Registry.GetValue(GlobalDefinitions.ProductRegKey, LastAppStartValue, null) as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
                    return DateTime.FromBinary(binary);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Common, "GetLastAppStart: " + ex.Message);
            }
            return DateTime.MinValue;
        }

        public static void SetCulture(string cultureCode)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
            TaskFactory.CultureCode = cultureCode;
        }

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int state);

        /// <summary>True while a full-screen application, presentation or game runs (the shell's notification state is
        /// neither "not present" (1) nor "accepts notifications" (5)); false when the shell can't tell.</summary>
        public static bool IsFullScreenAppRunning()
        {
            try
            {
                int state;
                if (SHQueryUserNotificationState(out state) == 0)
                    return state != 1 && state != 5;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Common, "Unable to check if a full screen application is running: " + ex.Message);
            }
            return false;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "MessageBoxW")]
        private static extern int MessageBoxNative(IntPtr hWnd, string text, string caption, uint type);

        /// <summary>The system message box, for use before any window exists; button and icon carry the Win32 MB_ flag values (as WPF's enums do).</summary>
        public static int MessageBox<TButton, TIcon>(string text, string caption, TButton button, TIcon icon) where TButton : struct where TIcon : struct =>
            MessageBoxNative(IntPtr.Zero, text, caption, Convert.ToUInt32(button) | Convert.ToUInt32(icon));
    }
}
