// The window and dialog contracts, messages, languages, popup types and settings rows that the PrivacyPal
// view models, views and apps name (missing from the first commit); written from their callers after GameBooster's 086.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Dalrotia.PrivacyPal.Core.Contracts;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.UI.Common
{
    public interface IShowDialog
    {
        bool? ShowDialog();
    }

    /// <summary>A window resolved by name from the container.</summary>
    public interface IShow
    {
        bool? ShowDialog();
        void Show();
        void Hide();
        void Close();
        double Top { get; set; }
        double Left { get; set; }
    }

    public interface IHasOwner
    {
        void SetOwner(object owner);
    }

    public interface IHasContent
    {
        object Content { get; set; }
    }

    public interface IHasDataContext
    {
        object DataContext { get; set; }
    }

    public interface IOpenFileDialog : IShowDialog
    {
        bool Multiselect { get; set; }
        string[] FileNames { get; }
        bool KeepLastPath { get; set; }
    }

    public interface IFolderBrowserDialog : IShowDialog
    {
        string SelectedPath { get; set; }
        bool KeepLastPath { get; set; }
    }

    public interface ISaveFileDialog : IShowDialog
    {
        string FileName { get; set; }
    }

    /// <summary>The answers of the product's own message box.</summary>
    public enum MessageBoxResult { None, OK, Cancel, Yes, No, Close }

    /// <summary>The popups the popup program shows; FUR asks a user back who has not opened the product for 21 days.</summary>
    public enum PopupDialogType { None, FUR }

    /// <summary>The settings tabs in their order on the settings page.</summary>
    public enum SettingsPages { General }

    /// <summary>One settings tab; its content is built by GetContentFunc on each read.</summary>
    public class SettingsTabinfo
    {
        public string ViewKey { get; set; }
        public object Header { get; set; }
        public object Content => GetContentFunc();
        public Func<object> GetContentFunc { private get; set; }
    }

    /// <summary>A window message the main window received (its hook hands it to the application).</summary>
    public class WindowMessageEventArgs : EventArgs
    {
        public WindowMessageEventArgs(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Hwnd = hwnd;
            Msg = msg;
            WParam = wParam;
            LParam = lParam;
        }

        public IntPtr Hwnd { get; }
        public int Msg { get; }
        public IntPtr WParam { get; }
        public IntPtr LParam { get; }
    }

    public class WindowMessage
    {
        public int Message { get; set; }
        public uint WParam { get; set; }
        public uint LParam { get; set; }
    }

    public class ConnectedToHostMessage { public string PipeName { get; set; } }
    public class ProfileChangedMessage { public PrivacyLevel Level { get; set; } }
    public class ProfileApplyInitializeMessage { public PrivacyLevel Level { get; set; } }
    public class ProfileChooserInitializeMessage { public PrivacyLevel Level { get; set; } }
    public class ProfileFineTuningMessage { public bool Enabled { get; set; } }
    public class TracesCleanInitializeMessage { public List<MasterScannerScanner> Cleaners { get; set; } }
    public class TracesCleanDoneInitializeMessage { public List<MasterScannerScanner> Cleaners { get; set; } }
    public class TracesSelectInitializeMessage { public Dictionary<MasterScannerScanner, CleanerItemsSummaryResponse> ScannerData { get; set; } }
    public class TracesSelectUpdateMessage { public MasterScannerScanner Cleaner { get; set; } }
    public class TracesShowCategoriesInitializeMessage
    {
        public MasterScannerScanner Cleaner { get; set; }
        public string Title { get; set; }
    }

    public class TracesShowDetailsInitializeMessage
    {
        public MasterScannerScanner Cleaner { get; set; }
        public string Title { get; set; }
        public bool HasCategories { get; set; }
        public string Category { get; set; }
    }

    /// <summary>A UI language. The selected one is the "UILanguage" setting of the General section (HKLM), or the
    /// one given for this run with -lang.</summary>
    public class Language
    {
        private const string GeneralKey = @"SOFTWARE\Dalrotia\PrivacyPal\General";
        private static readonly string[] Codes = { "en-US", "de-DE", "fr-FR", "es-ES", "it-IT", "nl-NL", "pt-BR", "ru-RU", "ja-JP" };
        private static string _onetimeCultureCode;

        public Language(string name, string cultureCode, int index)
        {
            Name = name;
            CultureCode = cultureCode;
            Index = index;
        }

        public string Name { get; set; }
        public string CultureCode { get; set; }
        public int Index { get; set; }

        public override string ToString() => Name;

        public static ObservableCollection<Language> Languages =>
            new ObservableCollection<Language>(Codes.Select((c, i) => new Language(new CultureInfo(c).NativeName, c, i)));

        public static Language GetLanguage(string cultureCode) =>
            Languages.FirstOrDefault(l => string.Equals(l.CultureCode, cultureCode, StringComparison.OrdinalIgnoreCase)) ?? Languages[0];

        public static Language GetCurrentLanguage() => GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);

        public static Language GetSelectedLanguage()
        {
            if (_onetimeCultureCode != null)
                return GetLanguage(_onetimeCultureCode);
            using (var key = Registry.LocalMachine.OpenSubKey(GeneralKey))
                return GetLanguage(key?.GetValue("UILanguage")?.ToString());
        }

        /// <summary>Uses this language for this run only; the setting is not changed.</summary>
        public static void SetOnetimeLanguage(string cultureCode) => _onetimeCultureCode = cultureCode;
    }

    /// <summary>A row that shows or hides Items; it has no setting of its own.</summary>
    public class SettingsParameterExpanderInfo : SettingsParameterInfo
    {
        public SettingsParameterExpanderInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Expander;
            Section = "";
            Key = "";
        }

        public string StringExpanded { get; set; }
        public string StringCollapsed { get; set; }
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void SaveSetting() { }
        protected override void ReadSetting() { }
    }

    /// <summary>The page's description text; never saved.</summary>
    public class SettingsParameterPageDescriptionInfo : SettingsParameterInfo
    {
        public SettingsParameterPageDescriptionInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.PageDescription;
        }

        protected override void SaveSetting() { }
        protected override void ReadSetting() { }
    }

    /// <summary>A row with a button that runs ButtonCommand; it stores nothing.</summary>
    public class SettingsParameterButtonInfo : SettingsParameterInfo
    {
        public ICommand ButtonCommand { get; set; }
        public object ButtonText { get; set; }

        public SettingsParameterButtonInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Button;
            Default = 0;
        }

        protected override void SaveSetting() { }
        protected override void ReadSetting() { _value = _value ?? Default; }
    }

    /// <summary>A row choosing one of Items; ChangeActiveItem runs when the user picks another.</summary>
    public class SettingsParameterComboboxInfo : SettingsParameterInfo
    {
        public object Items { get; set; }

        public SettingsParameterComboboxInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Combobox;
        }

        protected virtual void OnActiveItemChanged() { }

        public ICommand ChangeActiveItem => new DelegateCommand(OnActiveItemChanged);
    }
}

namespace Dalrotia.PrivacyPal.UI.Common
{
    using System.Runtime.InteropServices;

    public static class UnityResolutionExtensions
    {
        /// <summary>Sets the view's DataContext to the view model registered as its type name plus "ViewModel".</summary>
        public static void SetDataContext(this IHasDataContext consumer, IUnityContainer container)
        {
            var viewModelName = consumer.GetType().Name + "ViewModel";
            if (!container.IsRegistered<object>(viewModelName))
                throw new InvalidOperationException("No view model registered as " + viewModelName);
            consumer.DataContext = container.Resolve<object>(viewModelName);
        }
    }

    public static class WinApi32Window
    {
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);

        /// <summary>Puts the window above all others without moving, sizing or activating it.</summary>
        public static void ShowWindowTopMost(IntPtr hwnd) => SetWindowPos(hwnd, new IntPtr(-1), 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0010 | 0x0040);
    }
}

namespace Dalrotia.PrivacyPal.UI.Common
{
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Core.CommonUtils;

    /// <summary>Reaching the main UI that already runs (its window is found by its title).</summary>
    public static class Utilities
    {
        private const string AppExe = "Dalrotia.PrivacyPal.UI.Application.exe";
        private const uint WM_USER_STARTAPP = 0x0401;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>Asks the running main UI to show page; false when its window can't be found.</summary>
        public static bool SwitchToRunningInstance(AppStartPage page = AppStartPage.None, bool showError = false)
        {
            IntPtr window;
            try { window = FindWindow(null, Resources.Text.Localization.DalrotiaPrivacyOptimizer); }
            catch (Exception ex) { Log.Warning(LogModule.UI, "FindWindow failed: " + ex.Message); window = IntPtr.Zero; }
            if (window == IntPtr.Zero)
            {
                Log.Warning(LogModule.UI, "Can't find the main window handle of the running instance");
                return false;
            }
            PostMessage(window, WM_USER_STARTAPP, (IntPtr)(int)page, IntPtr.Zero);
            SetForegroundWindow(window);
            return true;
        }

        /// <summary>True unless a main UI runs in another user's session.</summary>
        public static bool IsRunningInstanceByCurrentUser() =>
            Process.GetProcessesByName(Path.GetFileNameWithoutExtension(AppExe)).All(p => p.SessionId == Process.GetCurrentProcess().SessionId);
    }
}
