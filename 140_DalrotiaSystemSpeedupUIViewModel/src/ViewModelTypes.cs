// The view-model side types the view models use and no first-commit file declares (written from their callers).
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>A file's shell icon as PNG bytes (the popups show the icons of new startup entries).</summary>
    public static class ShellIcon
    {
        public static byte[] GetIconBitmapBits(string path, int size)
        {
            try
            {
                using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                using (var bitmap = new System.Drawing.Bitmap(icon.ToBitmap(), size, size))
                using (var stream = new System.IO.MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    return stream.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public interface IOpenFileDialog
    {
        bool Multiselect { get; set; }
        string[] FileNames { get; }
        bool? ShowDialog();
    }

    public interface ISaveFileDialog
    {
        string FileName { get; set; }
        string Filter { get; set; }
        string InitialDir { get; set; }
        bool? ShowDialog();
    }

    public interface IFolderBrowserDialog
    {
        string SelectedPath { get; set; }
        bool? ShowDialog();
    }

    public interface IInputBoxDialog
    {
        string Input { get; set; }
        bool? ShowDialog();
        bool? ShowDialog(string title, string text);
    }

    public class CloseDialogMessage { public MessageBoxResult Result { get; set; } }

    public class SynchLanguageMessage { public string CultureCode { get; set; } }

    public class UpgradeNowContentMessage
    {
        public bool Show { get; set; }
        public ShowUpgradeNowMessageOrigin Content { get; set; }
        public ShowUpgradeNowMessageOriginDetail ContentDetail { get; set; }
    }

    public class DeviceInGoodShapeMessage { }

    public class UpdateRemoveCookieMessage { public List<string> KeepCookieList { get; set; } }

    public class QueryOptimizationMessage
    {
        public string Name { get; set; }
        public bool InProgress { get; set; }
        public bool ScanIsCanceled { get; set; }
        public object ScannerInfo { get; set; }
    }

    public class StartOptimizeMessage
    {
        public string Name { get; set; }
        public List<StartOptimizeMessageScannerInfoItem> ScannerInfo { get; set; }
        public bool ScanIsCanceled { get; set; }
    }

    /// <summary>One scanner's selection as the scan page hands it to the optimize page.</summary>
    public class StartOptimizeMessageScannerInfoItem
    {
        public string Name { get; set; }
        public bool IsChecked { get; set; }
        public bool IsVisible { get; set; }
        public long CheckedCount { get; set; }
        public long CheckedSize { get; set; }
        public bool ExpertMode { get; set; }
    }

    public class UpdateUIScoresMessage { public string Name { get; set; } }

    public class ScannerResultsCleanMessage { }

    public class ScannerResultsResetScrollPositionMessage { }

    public class ScannerResultsUpdateSelectedMessage
    {
        public string Category;
        public string Subcategory;
        public long ChangedItems;
        public long ChangedSize;
        public bool IsPowerCleaner;
    }

    public enum OptimizedEventMessageSource { AdvancedCleaner, FromOneClickFix }

    public class ScannerResultsSendOptimizedEventMessage { public OptimizedEventMessageSource Source { get; set; } }

    public class ExpertModeChangedMessage
    {
        public bool Enabled { get; set; }
        public bool FromExpertModeDlg { get; set; }
    }

    /// <summary>Asks the results of one scanner (Name) to show, with its expert-mode state.</summary>
    public class SelectedScannerMessage
    {
        public string Name { get; set; }
        public bool ExpertMode { get; set; }
        public long ExpertModeExtraSize { get; set; }
    }

    /// <summary>The results of a category (all when Category is empty) changed; CheckAll checks all its lines.</summary>
    public class UpdateScannerResultsMessage
    {
        public string Category { get; set; }
        public string Subcategory { get; set; }
        public bool CheckAll { get; set; }
    }

    /// <summary>Starts a scan for the user session (the scan page runs it); forceScan rescans even with fresh results.</summary>
    public class StartScanMessage
    {
        public StartScanMessage(int sessionId, bool forceScan) { SessionId = sessionId; ForceScan = forceScan; }

        public int SessionId { get; private set; }
        public bool ForceScan { get; private set; }
    }

    /// <summary>Asks the scan page for the results of the last scan of the user session.</summary>
    public class GetScanResultsMessage { public int SessionId { get; set; } }

    /// <summary>Opens the details of one result category (the category results page).</summary>
    public class SelectedSubcategoryMessage
    {
        public string ScannerName { get; set; }
        public string Category { get; set; }
        public string Subcategory { get; set; }
    }

    /// <summary>The selection of one result line changed.</summary>
    public class UpdatedSelectedIssuesMessage
    {
        public string Cleaner { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public long CheckedCount { get; set; }
        public long CheckedSize { get; set; }
    }

    /// <summary>Asks the caller's results page to confirm switching expert mode on (ExtraTotalSize more to clean).</summary>
    public class ShowExpertModeConfirmationMessage
    {
        public long ExtraTotalSize { get; set; }
        public object CallerViewModel { get; set; }
    }

    public class BootOptimizerOptimizationFinishedMessage
    {
        public bool Optimized { get; set; }
        public bool Cancelled { get; set; }
    }

    public class BootOptimizerFoundProItemsMessage
    {
        public bool Cancelled { get; set; }
        public int ProStartupItems { get; set; }
    }

    public class BootOptimizerOptimizationResumeMessage { public BootOptimizationStage Stage { get; set; } }

    public class BootOptimizerOptimizationUpdateItemsMessage { public List<BootApplyOptimizeItem> Items { get; set; } }

    public class DiskOptimizerPreselectProfileMessage { public DiskOptimizerProfileType Profile { get; set; } }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public enum FeedbackType { OnGoing, Triggered }

    /// <summary>The settings window's tabs its callers open, each valued as its index in SettingsViewModel.InitializeSettingsTabs
    /// (the dashboard's device optimizer settings are the Scanner tab's).</summary>
    public enum SettingsPages { General = 0, DeviceOptimizer = 2, BootOptimizer = 3, PowerSchemes = 4 }

    public enum DiskOptimizerProfilePropertyKind { CheckBox, Button }

    public enum OneClickFixDoneMode { Default, Upsell, ApplicationJunkAnalysed }

    public class OneClickFixDoneModeMessage
    {
        public OneClickFixDoneMode Mode { get; set; }
        public long PotentialCleaningSize { get; set; }
    }

    /// <summary>A boot service row of a BootOptimizerServicesGroupInfo: found by its id, badged with the group.</summary>
    public class BootOptimizerServicesItemInfo { public int Id { get; set; } public bool ShowProBadge { get; set; } }

    public enum GridPattern { TwoTexts_TwoNumbers, TwoTexts_ThreeNumbers, TwoTexts_ThreeNumbers_PlusDots }

    public enum DataShredderPage { Parent, Editor, Progress, Result }

    /// <summary>The restore point types of Windows' System Restore (SRSetRestorePoint).</summary>
    public enum RestorePointType { APPLICATION_INSTALL = 0, APPLICATION_UNINSTALL = 1, DEVICE_DRIVER_INSTALL = 10, MODIFY_SETTINGS = 12, CANCELLED_OPERATION = 13 }

    /// <summary>The wizard a data shredder's model switches between its pages.</summary>
    public interface IFeatureMainViewModel
    {
        void SetActivePage(DataShredderPage page);
    }

    /// <summary>Runs an action on a background thread after a delay in milliseconds.</summary>
    public class ThreadSleepBusy
    {
        public ThreadSleepBusy(Action action, int delay)
        {
            Core.Common.Library.TaskFactory.Start("ThreadSleepBusy", () =>
            {
                System.Threading.Thread.Sleep(delay);
                action();
            });
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public delegate void DefragmenterDriveItemCheckedChangedHandler(DefragmenterDriveItem sender);
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public enum Free2PaidGroup { BannerShopPages, NoBannerShopPages, BannerUpsellPages, NoBannerUpsellPages, BannerBuyNowPages }

    /// <summary>The product's plug-in tools (run from the Tools board).</summary>
    public enum OptimizerPlugins { GameBooster }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>Raises PropertyChanged for the data classes below.</summary>
    public abstract class NotifyingItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Update(string propertyName) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public delegate void ListItemCheckedHandler(ListItem item);

    /// <summary>One row of a results list; a change of Checked is told to every list (OnChecked).</summary>
    public class ListItem : NotifyingItem
    {
        private bool _checked;

        public static event ListItemCheckedHandler OnChecked;

        public bool IsHeadline { get; set; }
        public bool IsItem { get; set; }
        public bool IsSelected { get; set; }
        public bool HasIcon { get; set; }
        public string Caption { get; set; }
        public long Size { get; set; }
        public string Details { get; set; }
        public ICommand CheckCommand { get; set; }
        // Only result categories can be unticked by default (risky); any other row counts as checked by default.
        public bool DefaultChecked { get; set; } = true;

        /// <summary>Ticks the row without telling the lists (OnChecked), so nothing is written back.</summary>
        public void Check_NoDBUpdate(bool value)
        {
            _checked = value;
            Update(nameof(Checked));
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value) return;
                _checked = value;
                OnChecked?.Invoke(this);
                Update(nameof(Checked));
            }
        }
    }

    /// <summary>A settings page tab; its content is made on first use.</summary>
    public class SettingsTabinfo
    {
        private object _content;

        public string ViewKey { get; set; }
        public object Header { get; set; }
        public Func<object> GetContentFunc { private get; set; }
        public object Content => _content ?? (_content = GetContentFunc?.Invoke());
    }

    public class SettingsSubTabInfo : NotifyingItem
    {
        private object _content;
        private object _selected;

        public object Header { get; set; }
        public Func<object> GetContentFunc { private get; set; }
        public object Content => _content ?? (_content = GetContentFunc?.Invoke());

        public object Selected
        {
            get { return _selected; }
            set { _selected = value; Update(nameof(Selected)); }
        }
    }

    public class ShowDefragmenterDetailsMessage
    {
        public char Drive { get; set; }
        public List<DefragmenterDriveInformation> Drives { get; set; }
    }

    public class DefragmenterAnalyzeResultsMessage { public List<DefragmenterDriveInformation> Drives { get; set; } }

    public class DefragmenterOptimizeResultsMessage { public List<char> Drives { get; set; } }

    public class StartDefragmenterAnalyzeMessage { public List<char> Drives { get; set; } }

    public class StartDefragmenterOptimizeMessage { public List<DefragmenterDriveInformation> Drives { get; set; } }

    /// <summary>A drive as the defragmenter pages pass it between each other.</summary>
    public class DefragmenterDriveInformation
    {
        public bool Checked { get; set; }
        public Fragmentation Fragmentation { get; set; }
        public string Icon { get; set; }
        public DateTime LastDefragmentation { get; set; }
        public char Letter { get; set; }
        public string Name { get; set; }
        public DefragmenterDriveItemType Type { get; set; }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DiskOptimizerInfo : NotifyingItem
    {
        public int Id { get; set; }
        public bool IsSeparator { get; set; }
        public string Icon { get; set; }
        public string Caption { get; set; }
        public ICommand Command { get; set; }
        public DiskOptimizerProfileType ProfileType { get; set; }
        public bool IsSelected { get; set; }
    }

    public class DiskExplorerInfo : NotifyingItem
    {
        public int Id { get; set; }
        public bool IsSeparator { get; set; }
        public bool IsVisible { get; set; }
        public ICommand Command { get; set; }
        public IDiskExplorerServiceClient DiskExplorerService { get; set; }
        public DiskExplorerFolder Folder { get; set; }
        /// <summary>The folder's path as the host resolves it for this session (empty when it can't).</summary>
        public string FolderPath => DiskExplorerService?.GetFolderInfo(new DiskExplorerFolderInfoArgs
            { Folder = Folder, SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId })?.Path;
    }

    public class DiskOverviewInfo : NotifyingItem
    {
        public string DiskName { get; set; }
        public long DiskSize { get; set; }
        public long FreeSize { get; set; }
        public bool FirstItem { get; set; }
        public object Texts { get; set; }
        public ICommand SmartDetailsCommand { get; set; }
        private int _smartStatus;
        /// <summary>The drive's SMART status as a SmartStatus number (the view's triggers read 1-3).</summary>
        public int SmartStatus { get { return _smartStatus; } set { _smartStatus = value; Update("SmartStatus"); } }
    }

    public class BootOptimizerModeInfo : NotifyingItem
    {
        private bool _isChecked;

        public BootOptimizerMode Mode { get; set; }
        public string BootTime { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string[] DescriptionListing { get; set; }
        public bool Enabled { get; set; }
        public string ProBadgeText { get; set; }
        public ICommand ProBadgeCommand { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; Update(nameof(IsChecked)); }
        }
    }

    public delegate void AdvancedCleanerCategoryCheckedHandler(AdvancedCleanerCategory sender);

    /// <summary>A result category row; a change of IsChecked is told to IsCheckedChanged unless a parent
    /// is setting its children (NotifyUpdateCount above 0).</summary>
    public class AdvancedCleanerCategory : NotifyingItem
    {
        private bool? _isChecked;

        public event AdvancedCleanerCategoryCheckedHandler IsCheckedChanged;

        public int NotifyUpdateCount { get; set; }

        public bool ShowSubcategoriesSize { get; set; }

        protected void NotifyIsCheckedChanged()
        {
            if (NotifyUpdateCount == 0) IsCheckedChanged?.Invoke(this);
        }

        public string CategoryId { get; set; }
        public string SubcategoryId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public char Icon { get; set; }
        public bool HasSize { get; set; }
        public virtual long Size { get; set; }
        public virtual long SelectedSize { get; set; }
        public virtual long ItemsCount { get; set; }
        public virtual long ItemsSelected { get; set; }
        public virtual bool AllSelected => ItemsCount == ItemsSelected;
        public bool ShowProBadge { get; set; }

        public virtual bool? IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; Update(nameof(IsChecked)); NotifyIsCheckedChanged(); }
        }
    }

    public class ScannerDisplayOverviewInfo
    {
        public string Category { get; set; }
        public string Subcategory { get; set; }
    }

    /// <summary>A row of the details lists (files, registry, startup...); the filter box matches StringForFilter.</summary>
    public abstract class DetailedResultsListItem : NotifyingItem
    {
        private bool _isChecked;

        public abstract string StringForFilter { get; }

        public long Id { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; Update(nameof(IsChecked)); }
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common.Messaging
{
    /// <summary>Tells the main window that a modal dialog opened (blocks other input) or closed.</summary>
    public class DialogMessage
    {
        public bool DialogIsOpen { get; set; }
    }
}
