// The UI.Common contracts the views, view models, tray, popup and app use, declared nowhere in the first
// commit (the Optimizer's 039 and GameBooster's 086 hold their own copies under their namespaces).
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>The popups by name; the popup exe takes one as argv[1]. Bits 16-27 carry an application specialization.</summary>
    public enum PopupDialogType
    {
        None = 0, BootTime, BootTimePopup, SystemBootTime, StartupGuard, StartupGuardPopup, Issues, SystemIssues,
        JunkAndIssuesPopup, Restarts, RestartsCounterPopup, LicenseExpired, LicenseExpiredPopup, Incompatible,
        IncompatibleProductAlert, BootOptimizerResult, OneMinTutorialTip, SystemScanComplete,
        FreePerformanceUnderMonitoring = 0x00010000, DriversProtectUnderMonitoring = 0x00020000,
        DriversProtectRestartRequired = 0x00040000, AutomaticLevelRecommendation = 0x00080000
    }

    /// <summary>A window the container hands out by name (main window, popups, dialogs).</summary>
    public interface IShow
    {
        void Show();
        void Hide();
        bool? ShowDialog();
        void Close();
        double Top { get; set; }
        double Left { get; set; }
    }

    /// <summary>A view whose data context the view models set.</summary>
    public interface IHasDataContext
    {
        object DataContext { get; set; }
    }

    public interface IHasOwner
    {
        System.Windows.Window Owner { get; set; }
    }

    /// <summary>The main window's "new feature" overlay, which the promotions close.</summary>
    public interface INewFeatureOverlay
    {
        void ShowNewFeature(string viewName);
        void HideNewFeature();
    }

    public interface ICanShow
    {
        bool CanShow();
    }

    public interface ISetScrollPosition
    {
        void ScrollToTop(string previousView);
    }

    /// <summary>Opens the registered dialog window (popupKey) for a view model and waits for it to close.</summary>
    public interface IDialogService
    {
        bool? ShowDialog(object ownerViewModel, object viewModel, string popupKey);
    }

    public delegate void HelpOverlayClickedEventHandler(object sender);

    /// <summary>The main window's in-app help layer: dots over named elements with their help texts.</summary>
    public interface IHelpOverlay
    {
        event HelpOverlayClickedEventHandler HelpOverlayClicked;
        List<double> GetPositionOfMainWindow();
        void DrawEllipse(string elementName, System.Tuple<double, double, double, double> position, int[] location, string text, bool showText);
        void RemoveAllEllipses();
    }

    public delegate void AdClickedEventHandler(object sender, string href);

    /// <summary>The main window's ads area.</summary>
    public interface IAdsManager
    {
        event AdClickedEventHandler AdClicked;
        void CreateAdsArea();
        void ShowAds(string url);
        void HideAds();
        void RemoveAdsArea();
    }

    /// <summary>The running application, as the view models may stop it.</summary>
    public interface IApplication
    {
        void Shutdown();
    }

    /// <summary>A region whose content can be set (the debug test views).</summary>
    public interface IHasContent
    {
        object Content { get; set; }
    }

    public enum ShowUpgradeNowMessageOriginDetail { None, Advanced, ButtonProBadge }

    public class ActivateOnWatchMessage { public string NextView { get; set; } }

    public enum GlobalCheckFailure { None, WindowsServiceNotRunning }

    /// <summary>The app's start check (077's InfrastructureService): is the Windows service running.</summary>
    public interface ISystemSpeedupInfrastructureService
    {
        GlobalCheckFailure RunGlobalCheck();
    }

    /// <summary>A UI language; the selected one is the UILanguage value under the product's General key.</summary>
    public class Language
    {
        public Language(string name, string cultureCode)
        {
            Name = name;
            CultureCode = cultureCode;
        }

        public string Name { get; set; }
        public string CultureCode { get; set; }

        public override string ToString() => Name;

        /// <summary>The language's English name in letters only ("german"), as the installer's /LANG switch takes it.</summary>
        public string OldLanguageName =>
            new string(new System.Globalization.CultureInfo(CultureCode).Parent.EnglishName.Where(char.IsLetter).ToArray()).ToLowerInvariant();

        private static readonly string[] Codes = { "en-US", "de-DE", "fr-FR", "es-ES", "it-IT", "nl-NL", "pl-PL", "pt-BR", "ru-RU", "tr-TR", "ja-JP", "id-ID", "zh-CN", "zh-TW" };

        public static List<Language> GetLanguages() =>
            Codes.Select(c => new Language(new System.Globalization.CultureInfo(c).NativeName, c)).ToList();

        /// <summary>Exact tags only; anything else falls back to English.</summary>
        public static Language GetLanguage(string cultureCode) =>
            GetLanguages().FirstOrDefault(l => l.CultureCode == cultureCode) ?? GetLanguages()[0];

        public static Language GetCurrentLanguage() => GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);

        public static Language GetSelectedLanguage()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Speedup\General"))
                return GetLanguage(key?.GetValue("UILanguage")?.ToString());
        }
    }

    /// <summary>A window message the main window passes on to the view models.</summary>
    public class WindowMessage
    {
        public int Message;
        public uint WParam;
        public uint LParam;
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>Brings windows to the front through user32.</summary>
    public static class WinApi32Window
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool SetForegroundWindow(System.IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool SetWindowPos(System.IntPtr hWnd, System.IntPtr after, int x, int y, int cx, int cy, uint flags);

        /// <summary>Restores the window if minimised and makes it the foreground window.</summary>
        public static void ActivateMainWindow(System.IntPtr hwnd)
        {
            ShowWindow(hwnd, 9); // SW_RESTORE
            SetForegroundWindow(hwnd);
        }

        /// <summary>Puts the window above all others without moving, sizing or activating it.</summary>
        public static void ShowWindowTopMost(System.IntPtr hwnd) =>
            SetWindowPos(hwnd, new System.IntPtr(-1), 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0010); // HWND_TOPMOST; NOSIZE|NOMOVE|NOACTIVATE
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>The running main UI and the UI's registry settings, as the popup, tray and app reach them.</summary>
    public static class Utilities
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetForegroundWindow(int hWnd);

        /// <summary>Tells the running main window which page to open (WM_USER + 1); false when none runs.</summary>
        public static bool SwitchToRunningInstance(Core.Common.Library.AppStartPage page = Core.Common.Library.AppStartPage.None, bool showError = false)
        {
            int pWnd = Core.Common.Library.GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe", Resources.Text.Localization.QuaneTo);
            if (pWnd == 0)
            {
                if (showError)
                    System.Windows.MessageBox.Show(Resources.Text.Localization.QuaneTo);
                return false;
            }
            Core.Common.Library.GlobalFunctions.PostMessage(pWnd, 1025u, (System.IntPtr)(int)page, System.IntPtr.Zero);
            SetForegroundWindow(pWnd);
            return true;
        }

        public static bool IsRunningInstanceByCurrentUser()
        {
            var instances = System.Diagnostics.Process.GetProcessesByName("Dalrotia.SystemSpeedup.UI.Application");
            return instances.All(p => p.SessionId == System.Diagnostics.Process.GetCurrentProcess().SessionId);
        }

        /// <summary>The DisableHWAcceleration setting under the product's General key ("1" forces software rendering).</summary>
        public static bool IsHardwareAccelerationDisabled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Speedup\General"))
                return key?.GetValue("DisableHWAcceleration")?.ToString() == "1";
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>A view finds its view model by name: the view's type name plus "ViewModel", resolved as object.</summary>
    public static class UnityResolutionExtensions
    {
        public static void SetDataContext(this IHasDataContext consumer, Microsoft.Practices.Unity.IUnityContainer container, string viewModelAppendix = "ViewModel")
        {
            string viewModelName = consumer.GetType().Name + viewModelAppendix;
            // A view model that is not registered leaves the DataContext unchanged.
            if (container.IsRegistered(typeof(object), viewModelName))
                consumer.DataContext = container.Resolve(typeof(object), viewModelName);
        }
    }
}
