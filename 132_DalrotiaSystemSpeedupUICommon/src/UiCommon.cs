// The UI.Common types the settings rows and the view models use, declared nowhere in the first commit
// (the Optimizer's 039 and GameBooster's 086 hold their own copies under their namespaces).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public enum SettingsParameterStyle
    {
        Checkbox, Combobox, CheckBoxEdit, Headline, Expander, Selector, DriveList, Button, Edit, StringList, CheckBoxInput, PageDescription
    }

    /// <summary>Which screen sent the user to the upgrade page.</summary>
    public enum ShowUpgradeNowMessageOrigin
    {
        None, Default, ActionTryToClickOnProFeature, Autorun, BatteryOptimizationCard, BootOptimizer, BootOptimizerUltra, DashBoard,
        Defragmenter, DiskToolsFreeScanResult, FixOverview, LargeFileFinder, ModeSwitching, OneClickFixDone, OneClickFixOverview,
        OptimizeSection, ProBootOptimizerAutomatic, ProBootOptimizerManual, ProDeviceOptimizer, ProDeviceOptimizerDone, ProEnergySaver,
        ProOnWatch, ProPowerBoost, ProStartupGuard, ProTools, Settings, SettingsInformation, SettingsStartupGuard, ShowScannerResults,
        SystemCareAutomaticCleanup, ToolAccess
    }

    public static class RefreshSettingsMessageName
    {
        public static string General = "General";
        public static string Scanner = "Scanner";
        public static string PowerSchemes = "PowerSchemes";
        public static string License = "License";
        public static string BootOptimizer = "BootOptimizer";
        public static string Defragmenter = "Defragmenter";
        public static string SystemCare = "SystemCare";
        public static string FileSearch = "FileSearch";
    }

    /// <summary>Tells the rows and boards that the settings of one section (Name) changed.</summary>
    public class RefreshSettingsMessage
    {
        public string Name;

        public RefreshSettingsMessage(string name)
        {
            Name = name;
        }

        public RefreshSettingsMessage() { }
    }

    public class ShowUpgradeNowMessage
    {
        public ShowUpgradeNowMessageOrigin Origin { get; set; }
        public ShowUpgradeNowMessageOriginDetail OriginDetail { get; set; }
    }

    public delegate string SettingsParameterStringListAddEvent(SettingsParameterStringListInfo sender);

    public delegate void SettingsParameterStringListNotifyEvent(SettingsParameterStringListInfo sender);

    /// <summary>
    /// The message bus between view models: Send delivers a message to every live recipient registered
    /// for its type. Recipients are held weakly, so a registration does not keep them alive: an action that is the
    /// recipient's own method is kept as that method.
    /// </summary>
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        private readonly Dictionary<Type, List<Tuple<WeakReference, Delegate, System.Reflection.MethodInfo>>> _recipients = new Dictionary<Type, List<Tuple<WeakReference, Delegate, System.Reflection.MethodInfo>>>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            var own = action != null && recipient != null && ReferenceEquals(action.Target, recipient);
            lock (_recipients)
            {
                if (!_recipients.TryGetValue(typeof(TMessage), out var list))
                    _recipients[typeof(TMessage)] = list = new List<Tuple<WeakReference, Delegate, System.Reflection.MethodInfo>>();
                list.Add(Tuple.Create(new WeakReference(recipient), own ? null : (Delegate)action, own ? action.Method : null));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Tuple<WeakReference, Delegate, System.Reflection.MethodInfo>> targets;
            lock (_recipients)
            {
                if (!_recipients.TryGetValue(typeof(TMessage), out var list)) return;
                list.RemoveAll(r => !r.Item1.IsAlive);
                targets = list.ToList();
            }
            foreach (var target in targets)
            {
                if (target.Item3 == null)
                {
                    ((Action<TMessage>)target.Item2)(message);
                    continue;
                }
                var recipient = target.Item1.Target;
                if (recipient != null)
                    ((Action<TMessage>)Delegate.CreateDelegate(typeof(Action<TMessage>), recipient, target.Item3))(message);
            }
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    // The app's own message-box choices (the WPF values where WPF has them, so they cast to System.Windows' enums).
    public enum MessageBoxButton { None = -1, OK = 0, Ok = OK, OkCancel = 1, YesNoCancel = 3, YesNo = 4, OkDoNotShowAgain = 10, OkDontShowAgainCancel = 11 }

    public enum MessageBoxImage { None = 0, Hand = 16, Error = Hand, Question = 32, Exclamation = 48, Warning = Exclamation, Information = 64 }

    public enum MessageBoxResult { None = 0, OK = 1, Ok = OK, Cancel = 2, Yes = 6, No = 7, Close = 10, DoNotShowAgain = 11 }

    public enum MessageBoxOptions { None = 0, DefaultDesktopOnly = 0x20000 }

    /// <summary>The message box the views offer (107's MessageBoxService): true for OK/Yes, false for No/Cancel.</summary>
    public interface IMessageBox
    {
        bool? Show(string messageBoxText, MessageBoxButton button);

        bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, bool useSeparateWindow);

        bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, object customContent = null, bool useSeparateWindow = false);

        int Show(string messageBoxText, string[] buttonTitles, MessageBoxImage icon, uint highlightedInfo);
    }

    public static class MessageBoxExtensions
    {
        /// <summary>The box in the main window (no separate window).</summary>
        public static bool? Show(this IMessageBox messageBox, string messageBoxText, MessageBoxButton button, MessageBoxImage icon) =>
            messageBox.Show(messageBoxText, button, icon, false);
    }
}
