// The members of the tray's Utils that its callers use and no first-commit file declares.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public static partial class Utils
    {
        /// <summary>Setting name and default (seconds) of the startup guard's check period, as BootOptimizerPopupManager
        /// reads them (119's BootOptimizerKeys and Defaults lack them).</summary>
        public const string StartupGuardCheckPeriodKey = "StartupGuardCheckPeriod";
        public const string StartupGuardCheckPeriodDefault = "120";

        /// <summary>The start-page switch of the main app: ParamToAppStartPage drops the leading switch character.</summary>
        public static string AppStartPageToParam(AppStartPage page) => "-" + page;

        /// <summary>True when the service's tray connection pipe (the one the notification proxy is created on) exists.</summary>
        public static bool HostConnectionPipeExists() => PipeServiceHelper.PipeExists("TrayConnectionServicePipe", 0u);

        /// <summary>No balloon while the main window is open, as the tray's other reminders.</summary>
        public static bool ShowNotificationMessage(NotificationMessageId messageId) =>
            GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe", Localization.QuaneTo) <= 0;

        /// <summary>The text the service sent with the message (empty when none, which shows no balloon).</summary>
        public static string FormatNotificationMessage(NotificationMessageId messageId, List<string> messageParams) =>
            string.Join(Environment.NewLine, messageParams ?? new List<string>());

        public static bool SpeedupUIProcessRunning() => Process.GetProcessesByName("Dalrotia.SystemSpeedup.UI.Application").Any();

        /// <summary>Marks that the tray installed an update (General\Updated = 1).</summary>
        public static void SetUpdatedFlag() => Registry.SetValue(Path.Combine(GlobalDefinitions.SpeedupRegKey, SettingsSections.General), "Updated", 1);

        /// <summary>First update check ten minutes after the tray started.</summary>
        public static int UpdateWaitDelay() => 10 * 60 * 1000;

        public static bool IsBetaVersion() =>
            (Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "")
                .IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>The startup guard's changed entries as the popup's view model lists them.</summary>
        public static List<BootWatchItem> ToBootWatchItems(IEnumerable<StartupGuardItem> items) =>
            items?.Select(i => new BootWatchItem { Name = i.Name, Path = i.Location }).ToList();
    }
}
