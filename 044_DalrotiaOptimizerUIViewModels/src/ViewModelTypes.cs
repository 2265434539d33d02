// The view-model side types the view models use and no first-commit file declares (written from their
// callers; PopupTextItem, the defragmenter drive item, BenefitsItem and DriveInfo after their SystemSpeedup twins in 140).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Dalrotia.Optimizer.Infrastructure.Presentation;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class PopupTextItem : INotifyPropertyChanged
    {
        private string _text;

        public string AutomationId { get; set; }
        public object FontSize { get; set; }
        public object FontFamily { get; set; }
        public object Foreground { get; set; }
        public object Margin { get; set; }
        public double LineHeight { get; set; }

        public string Text
        {
            get { return _text; }
            set { _text = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public enum HarmfulItemsConfirmationKind { Singular, Plural, None }

    public enum FeedbackType { OnGoing, Triggered }

    /// <summary>The settings window's tabs its callers open, each valued as its index in SettingsViewModel.InitializeSettingsTabs.</summary>
    public enum SettingsPages { General = 0, SystemCareSettingsPage = 1, PowerSchemes = 4 }

    public enum DiskOptimizerProfilePropertyKind { CheckBox, Button }

    public enum ItemsFilter { All, Enabled, Disabled, Delayed }

    public delegate void BootOptimizerServicesChangedEventHandler(BootOptimizerServicesItemInfo sender, Core.Services.Interface.BootStoreItemState oldState, Core.Services.Interface.BootStoreItemState newState);

}

namespace Dalrotia.Optimizer.UI.ViewModels.Utilities
{
    /// <summary>The Optimizer's plug-in tools (run from the Tools board).</summary>
    public enum OptimizerPlugins { GameBooster }
}

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools
{
    public enum DefragmenterDriveItemType { LocalHdd, LocalSsd, RemovableHdd, RemovableSsd }

    /// <summary>One drive of the defragmenter's list; checking it tells the list (CheckedChanged).</summary>
    public class DefragmenterDriveItem : INotifyPropertyChanged
    {
        private bool _checked = true;

        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; CheckedChanged?.Invoke(this); }
        }

        public string Icon { get; set; } = string.Empty;
        public char Letter { get; set; } = '?';
        public string Name { get; set; } = string.Empty;
        public DefragmenterDriveItemType Type { get; set; }
        public float Fragmentation { get; set; }
        public DateTime LastDefragmentation { get; set; }

        public event Action<DefragmenterDriveItem> CheckedChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public void Update(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Dalrotia.Optimizer.UI.ViewModels.OneClickFix
{
    /// <summary>One benefit tile of the one-click-fix overview: title, value and the points of its chart.</summary>
    public class BenefitsItem : ViewModel2
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Value { get; set; }
        public List<Tuple<long, DateTime>> Points { get; set; }
        public string NoDataTitle { get; set; }
        public ICommand NoDataCommand { get; set; }
        public Core.Services.Interface.UserBenefit BenefitType { get; set; }
        public string LineColor { get; set; }
        public string Margin { get; set; }
        public string PointInfoFormat { get; set; }
    }
}

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Storage
{
    /// <summary>One drive of the storage page.</summary>
    public class DriveInfo : ViewModel2
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public ulong TotalSize { get; set; }
        public ulong FreeSpace { get; set; }
        public uint FillingProcent { get; set; }
        public string SmartStatus { get; set; }
        public bool IsChecked { get; set; }
        public System.Windows.Media.Brush SmartStatusColor { get; set; }
    }
}

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>Marks a class the obfuscator's trimming keeps.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SmartTrimAttribute : Attribute { }

    /// <summary>Marks a class only reflection (the container) creates.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }

    /// <summary>
    /// Each popup is one type under the names its callers use: the host starts it as &lt;X&gt;Window (BootWatchService,
    /// OnWatchService, HostBootApplyService, BootTimeService), the popup's manager shows and registers its window under
    /// STARTUP_GURAD, Issues, Restarts or BootTimeResult, the popup window reads StartupGuard, JunkAndIssues, Restarts or
    /// BootTime, and its view model closes it under StartupGuard, IssuesPopup, RestartsPopup or BootTimePopup.
    /// </summary>
    public enum PopupDialogType
    {
        None, Issues, IssuesPopup = Issues, JunkAndIssues = Issues, IssuesWindow = Issues,
        StartupGuard, STARTUP_GURAD = StartupGuard, StartupGuardWindow = StartupGuard,
        StartupGuardNotification, ResultStartupGuard,
        Restarts, RestartsPopup = Restarts, RestartsWindow = Restarts,
        BootTime, BootTimePopup = BootTime, BootTimeResult = BootTime, BootTimeWindow = BootTime,
        Incompatible, LicenseExpired, LicenseExpiredPopup,
        LowOnHardDiskPopup, LowOnMemoryPopup, ProductUpdateNotification, RebootNotification, CareResultsNotification,
        CareUnfinishedNotification, WebFilter
    }

    /// <summary>Opens the registered dialog window (popupKey) for a view model and waits for it to close.</summary>
    public interface IDialogService
    {
        bool? ShowDialog(object ownerViewModel, object viewModel, string popupKey);
    }

    public interface IOpenFileDialog
    {
        bool Multiselect { get; set; }
        string[] FileNames { get; }
        bool? ShowDialog();
    }

    public interface IFolderBrowserDialog
    {
        string SelectedPath { get; }
        bool? ShowDialog();
    }
}

// Namespaces the files import; their types were never part of the first commit.
namespace Dalrotia.Optimizer.UI.Common.Managers { }
namespace Dalrotia.Optimizer.UI.Common.Visibility { }
namespace Dalrotia.Optimizer.UI.Common.Services { }
namespace Dalrotia.Optimizer.UI.ViewModels.Workflows { }
namespace Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel { }
namespace Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel.Core { }
namespace Dalrotia.Optimizer.UI.Resources { }
namespace Dalrotia.Optimizer.UI.Styles.Standard.Components { }
namespace Dalrotia.Optimizer.UI.ViewModels.Workflows.Subworkflows { }
