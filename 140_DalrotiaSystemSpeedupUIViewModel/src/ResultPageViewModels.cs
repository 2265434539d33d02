// The view models that the 107 views BootOptimizerDashboard, DriverList, EmptyFileFinderResults and
// LargeFolderFinderResults name and no first-commit file declares; written from those views and the 119 client interfaces.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>The last boots, newest first (BootHistory: date, seconds, reason), as chart points oldest first
    /// (HistoryPoints, x = index, y = seconds) in the frame every point is drawn in (HistoryScale).</summary>
    public class BootOptimizerDashboardViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Used both as the number requested from the service and as the Take limit, so no more
        /// than 8 boots are shown even if the service returns more.
        /// </summary>
        private const int HistoryLength = 8;

        [Dependency]
        public IBootTimeServiceClient BootTimeService { get; set; }

        public PointCollection HistoryPoints { get; } = new PointCollection();

        public PointCollection HistoryScale { get; } = new PointCollection();

        public List<KeyValuePair<DateTime, Tuple<uint, BootTimeReason>>> BootHistory { get; } = new List<KeyValuePair<DateTime, Tuple<uint, BootTimeReason>>>();

        /// <summary>The tooltip line for the reasons that have a text.</summary>
        public Dictionary<BootTimeReason, string> ReasonDictionary { get; } = new Dictionary<BootTimeReason, string>
        {
            { BootTimeReason.WindowsUpdate, Localization.STR_SCAT_UWF_WIN_UPDATE },
            { BootTimeReason.Update, Localization.STR_SCAT_UWF_WIN_UPDATE },
            { BootTimeReason.HyperBoost, Localization.HyperBoostTitle },
            { BootTimeReason.RegularOptimization, Localization.FeatureBootOptimizer }
        };

        public bool OnShowView()
        {
            // A null Items becomes an empty list, so the Max, Take and loop below all run safely
            // with no boots.
            var items = BootTimeService.GetHistory(new BootTimeGetHistoryArgs { NumOfLastItems = HistoryLength }).Items ?? new List<BootTimeGetHistoryItemResponse>();
            BootHistory.Clear();
            // Newest first. Duration is divided by 1000 with integer division and cast to uint, so
            // 12750 becomes 12.
            BootHistory.AddRange(items.OrderByDescending(i => i.Date).Take(HistoryLength)
                .Select(i => new KeyValuePair<DateTime, Tuple<uint, BootTimeReason>>(i.Date, Tuple.Create((uint)(i.Duration / 1000), i.Reason))));
            HistoryScale.Clear();
            HistoryScale.Add(new Point(0, 0));
            // The frame spans (0,0) to (max(Count-1,1), longest boot). With no boots it is
            // (0,0)-(1,1), and with one boot of 20 s it is (0,0)-(1,20), so the x extent is never
            // zero.
            HistoryScale.Add(new Point(Math.Max(BootHistory.Count - 1, 1), BootHistory.Count == 0 ? 1 : BootHistory.Max(h => h.Value.Item1)));
            HistoryPoints.Clear();
            // The loop runs backwards because BootHistory is newest first. With 3 boots, i=2
            // (oldest) gives x=0 and i=0 (newest) gives x=2, so the newest boot is drawn on the
            // right.
            for (var i = BootHistory.Count - 1; i >= 0; i--)
                HistoryPoints.Add(new Point(BootHistory.Count - 1 - i, BootHistory[i].Value.Item1));
            // Only BootHistory is announced by name; HistoryPoints and HistoryScale are the same
            // instances refilled in place.
            Update("BootHistory");
            return true;
        }

        public void OnHideView() { }
    }

    /// <summary>The installed drivers, queried from the service; ColumnCollection holds the list's columns.</summary>
    public class DriverListViewModel : ViewModel2, IViewModelEvents
    {
        [Dependency]
        public IDriverListServiceClient DriverListService { get; set; }

        public ObservableCollection<GridViewColumn> ColumnCollection { get; } = new ObservableCollection<GridViewColumn>();

        public List<DriverItem> Drivers { get; private set; } = new List<DriverItem>();

        public bool OnShowView()
        {
            // Detaching before attaching keeps repeated shows from adding the handler twice;
            // removing a handler that is not attached does nothing.
            DriverListService.OnFinishedQueryDrivers -= OnDriversQueried;
            DriverListService.OnFinishedQueryDrivers += OnDriversQueried;
            // The result does not come back from this call; it arrives later through
            // OnDriversQueried.
            DriverListService.QueryDriverList();
            return true;
        }

        /// <summary>
        /// Once the page is hidden, a query that finishes later no longer updates it.
        /// </summary>
        public void OnHideView() => DriverListService.OnFinishedQueryDrivers -= OnDriversQueried;

        private void OnDriversQueried(DriverListResponse response)
        {
            // A null list becomes empty. The drivers are sorted by LoadOrder into a new list,
            // which replaces the property, so Update announces the new instance.
            Drivers = (response.Drivers ?? new List<DriverItem>()).OrderBy(d => d.LoadOrder).ToList();
            Update("Drivers");
            // GridViewColumn is a WPF object, so the columns are rebuilt on the UI dispatcher
            // whatever thread raised the event. When Application.Current is null the columns are
            // left as they were.
            Application.Current?.Dispatcher.Invoke((Action)(() =>
            {
                // The columns are cleared first, so the five columns never pile up when the page
                // is shown again. Each column binds to the DriverItem property of the same name.
                ColumnCollection.Clear();
                foreach (var name in new[] { "Name", "Publisher", "Version", "Description", "Path" })
                    ColumnCollection.Add(new GridViewColumn { Header = name, DisplayMemberBinding = new Binding(name), Width = 150 });
            }));
        }
    }

    /// <summary>The empty files the last scan found; cleaning the checked ones opens the clean page.</summary>
    public class EmptyFileFinderResultsViewModel : ViewModel2, IViewModelEvents
    {
        [Dependency]
        public IEmptyFileFinderServiceClient EmptyFileFinderService { get; set; }

        public ObservableCollection<GridViewColumn> ColumnCollection { get; } = new ObservableCollection<GridViewColumn>();

        public List<EmptyFile> EmptyFiles { get; private set; } = new List<EmptyFile>();

        /// <summary>
        /// Enabled only while at least one file is checked. The ids passed are a snapshot of the
        /// checked files taken when the command runs, after the page has been switched.
        /// </summary>
        public ICommand CleanCommand => GetCommand("CleanCommand", () =>
        {
            SetPage("EmptyFileFinderClean");
            EmptyFileFinderService.StartClean(new EmptyFileFinderStartCleanArgs { SelectedFileIds = EmptyFiles.Where(f => f.IsChecked).Select(f => f.FileId).ToList() });
        }, () => EmptyFiles.Any(f => f.IsChecked));

        public ICommand BackCommand => GetCommand("BackCommand", () => SetPage("EmptyFileFinderFolderSelection"));

        public bool OnShowView()
        {
            // Each service EmptyFile is wrapped in the view-model EmptyFile, which has the same
            // simple name, so the service type is written qualified. Every file starts checked, so
            // Clean is enabled whenever the scan found anything.
            EmptyFiles = (EmptyFileFinderService.QueryScanResult().EmptyFiles ?? new List<Core.Services.Interface.EmptyFile>())
                .Select(f => new EmptyFile(f) { IsChecked = true }).ToList();
            Update("EmptyFiles");
            // The command is refreshed because its condition reads EmptyFiles, which has just been
            // replaced.
            UpdateCommand("CleanCommand");
            return true;
        }

        public void OnHideView() { }

        /// <summary>
        /// The main view model is resolved by its registered name; if the result is not an
        /// EmptyFileFinderMainViewModel, nothing happens.
        /// </summary>
        private void SetPage(string page) => (Container.Resolve<object>("EmptyFileFinderMainViewModel") as EmptyFileFinderMainViewModel)?.SetActivePage(page);
    }

    /// <summary>The large-folder tree of the last scan: one root per scanned drive, sub-folders fetched on expand.</summary>
    public class LargeFolderFinderResultsViewModel : ViewModel2, IViewModelEvents
    {
        [Dependency]
        public ILargeFolderFinderServiceClient LargeFolderFinderService { get; set; }

        public ObservableCollection<GridViewColumn> ColumnCollection { get; } = new ObservableCollection<GridViewColumn>();

        public ObservableCollection<LargeFolder> RootFolders { get; } = new ObservableCollection<LargeFolder>();

        public bool OnShowView()
        {
            RootFolders.Clear();
            // The query for drive 0 also returns TotalRootDriveCount. The loop reuses that result
            // for i=0, so 3 drives cost 3 calls, not 4. With a count of 0 no root is shown, even
            // if RootDrive is set.
            var first = LargeFolderFinderService.QueryScanResult(new LargeFolderFinderSelectedRootDriveArgs { RootDriveToFetch = 0 });
            for (int i = 0; i < first.TotalRootDriveCount; i++)
            {
                var root = i == 0 ? first.RootDrive : LargeFolderFinderService.QueryScanResult(new LargeFolderFinderSelectedRootDriveArgs { RootDriveToFetch = i }).RootDrive;
                // Null roots are skipped, so RootFolders can be shorter than the count. Roots have
                // a null parent, and the service is handed to each one after construction.
                if (root != null)
                    RootFolders.Add(new LargeFolder(root, null) { LargeFolderFinderService = LargeFolderFinderService });
            }
            return true;
        }

        public void OnHideView() { }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    /// <summary>The file shredder's page keys (the view's type name).</summary>
    public enum FileShredderViewKeyNames { FileShredderChoose }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>The boot-optimizer results: the startup entries the analysis found (boot store "Found"), each one kept
    /// out of the optimization when the user whitelists it (the Boot exclusion list holds its record, BootOptimizerResultItem.ExclusionOf).</summary>
    public class BootOptimizerResultsViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// The backing field is read by the ListCollectionView filter every time the filter runs.
        /// OnShowView sets it directly because the view it would refresh is not built yet.
        /// </summary>
        private BootOptimizerFilterOption _filterOption;

        [Dependency]
        public IBootStoreServiceClient BootStoreService { get; set; }

        [Dependency]
        public IExclusionListServiceClient ExclusionListService { get; set; }

        public string Title => Localization.BootOptimizerResultsTitle;
        public string Subtitle => Localization.BootOptimizerShowAllItems;
        public string NoEntriesFound => Localization.LauncherStatusNothingOptimized;
        public string NoEntriesFoundSubtitle => Localization.TextOptimizationFinishedNothingOptimized;

        public List<BootOptimizerResultItem> ItemsList { get; private set; } = new List<BootOptimizerResultItem>();
        public ListCollectionView ItemsListView { get; private set; }
        public List<BootOptimizerFilterOption> FilterOptions { get; private set; } = new List<BootOptimizerFilterOption>();
        public bool IsItemsEnabled { get; set; }

        /// <summary>True while at least one found entry is not whitelisted.</summary>
        public bool OptimizationPossible => ItemsList.Any(i => !i.IsWhiteListed);

        public BootOptimizerFilterOption FilterOption
        {
            get => _filterOption;
            // The filter is re-run on the existing view; the null check covers the time before the
            // first show, when no view exists.
            set { _filterOption = value; ItemsListView?.Refresh(); Update("FilterOption"); }
        }

        public ICommand OpenCloseOptimizerDialogCommand => GetCommand("OpenCloseOptimizerDialogCommand",
            () => (Container.Resolve<object>(nameof(BootOptimizerViewModel)) as BootOptimizerViewModel)?.SetActivePage("BootOptimizerStartPage"));

        public bool OnShowView()
        {
            // The whitelist is read once per show. A null response or list counts as an empty
            // whitelist, so nothing is whitelisted.
            var whitelist = ExclusionListService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Boot })?.List ?? new List<string>();
            // The service is called once for the ids, then once per id. Null items are dropped. An
            // item is whitelisted when its exact record string, compared by ordinal match, is in
            // the list.
            ItemsList = (BootStoreService.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Found }).ItemIds ?? new List<long>())
                .Select(id => BootStoreService.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Found, ItemId = id }).Item)
                .Where(i => i != null).Select(i => new BootOptimizerResultItem(this, i, whitelist.Contains(BootOptimizerResultItem.ExclusionOf(i)))).ToList();
            // The first option, "All", has a null Kind, followed by one option per distinct kind
            // in the order the kinds first appear.
            FilterOptions = new List<BootOptimizerFilterOption> { new BootOptimizerFilterOption { FilterHeadline = Localization.All } };
            FilterOptions.AddRange(ItemsList.Select(i => i.Item.Kind).Distinct().Select(k => new BootOptimizerFilterOption { FilterHeadline = k.ToString(), Kind = k }));
            _filterOption = FilterOptions[0];
            // A null Kind passes every item. Otherwise only items of that kind pass, so choosing
            // option X shows only the X entries.
            ItemsListView = new ListCollectionView(ItemsList) { Filter = o => _filterOption?.Kind == null || ((BootOptimizerResultItem)o).Item.Kind == _filterOption.Kind };
            Update();
            // The current non-whitelisted set is sent on every show.
            SendItemsToOptimize();
            return true;
        }

        public BootOptimizerResultsViewModel()
        {
            // Registered in the constructor, before any show. Before the first show FilterOptions
            // is empty, so the reset does nothing; after that it selects "All" through the setter,
            // which also refreshes the view.
            Common.Messenger.Default.Register<Common.BootOptimizerResultsResetFilterMessage>(this, m => { if (FilterOptions.Count > 0) FilterOption = FilterOptions[0]; });
        }

        /// <summary>The modes page optimizes the found entries that are not whitelisted, to the state the analysis chose.</summary>
        private void SendItemsToOptimize() => Common.Messenger.Default.Send(new Common.BootOptimizerOptimizationUpdateItemsMessage
        {
            Items = ItemsList.Where(i => !i.IsWhiteListed).Select(i => new BootApplyOptimizeItem { Id = i.Item.Id, NewState = i.Item.OptimizedState }).ToList()
        });

        public void OnHideView() { }

        /// <summary>Adds the entry's record to the Boot exclusion list or takes it off.</summary>
        internal void SetWhiteListed(BootOptimizerResultItem item, bool whiteListed)
        {
            // The whole list is read from the service, changed and written back. Removing first
            // means adding never leaves two copies: whitelisting an entry already listed removes
            // it and adds it once. Remove takes out only the first match.
            var list = ExclusionListService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Boot })?.List ?? new List<string>();
            list.Remove(BootOptimizerResultItem.ExclusionOf(item.Item));
            if (whiteListed) list.Add(BootOptimizerResultItem.ExclusionOf(item.Item));
            ExclusionListService.SetList(new SetExclusionListRequest(ExclusionType.Boot, list));
            // OptimizationPossible is computed from the items, so it is announced after every
            // toggle.
            Update("OptimizationPossible");
            // The modes page gets the list recomputed from every item's IsWhiteListed.
            SendItemsToOptimize();
        }
    }

    public class BootOptimizerFilterOption
    {
        public string FilterHeadline { get; set; }
        /// <summary>
        /// Null means all kinds.
        /// </summary>
        public BootStoreItemKind? Kind { get; set; }
    }

    /// <summary>One found startup entry of the results list.</summary>
    public class BootOptimizerResultItem : ViewModel2
    {
        /// <summary>
        /// Toggles go through the owner, which keeps the exclusion list and the set sent for
        /// optimization in step.
        /// </summary>
        private readonly BootOptimizerResultsViewModel _owner;

        public BootOptimizerResultItem(BootOptimizerResultsViewModel owner, BootStoreItem item, bool isWhiteListed)
        {
            _owner = owner;
            Item = item;
            IsWhiteListed = isWhiteListed;
        }

        public BootStoreItem Item { get; }
        public bool IsWhiteListed { get; private set; }

        /// <summary>The entry's Boot exclusion record as the boot scan reads it: "group;title;location".</summary>
        public static string ExclusionOf(BootStoreItem i) => BootOptimizerGroups.Of(i.Kind) + ";" + i.Title + ";" + i.SystemPath;

        public string Headline => Item.Title;
        /// <summary>
        /// A null TargetFile becomes "", so FileName is "" rather than null.
        /// </summary>
        public string FileName => System.IO.Path.GetFileName(Item.TargetFile ?? "");
        public string Subheadline => Item.Publisher;
        public string FileLocation => Item.TargetFile;

        public ICommand SwitchStateCommand => GetCommand("SwitchStateCommand", () =>
        {
            // The flag is flipped before the owner is called, because the owner's
            // SendItemsToOptimize reads IsWhiteListed on every item, this one included.
            IsWhiteListed = !IsWhiteListed;
            _owner.SetWhiteListed(this, IsWhiteListed);
            Update("IsWhiteListed");
        });
    }
}
