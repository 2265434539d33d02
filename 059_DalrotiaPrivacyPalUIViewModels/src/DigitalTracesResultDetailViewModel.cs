/*
 * Shows the individual items of a scan result, for one category or for the whole cleaner, as a
 * filterable checklist. TracesShowDetailsInitializeMessage supplies the Title, Cleaner, Category
 * and whether categories exist; OnShowView then subscribes and queries the items. OnResultItems
 * builds _items on the dispatcher, chooses the column headers and wraps the items in a
 * CollectionViewSource filtered by FilterText. Count and size totals cover all items, while
 * AllChecked, CheckAll and Reset work on the filtered view only. OnHideView drops the items, the
 * view and the counters, and unsubscribes.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Dalrotia.PrivacyPal.Core.Contracts;
    using Dalrotia.PrivacyPal.Core.Host;
    using Dalrotia.PrivacyPal.Infrastructure.Presentation;
    using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.UI.Common;
    using Dalrotia.PrivacyPal.UI.Resources.Text;
    using Localization = Dalrotia.PrivacyPal.UI.Resources.Text.Localization; // not System.Windows.Localization
    using Dalrotia.PrivacyPal.UI.Styles;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Unity;

    using Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.UI.ViewModels.Utilities;

    public class DigitalTracesResultDetailViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Suppresses Item_PropertyChanged recomputes while a loop writes many IsChecked values.
        /// </summary>
        private bool _settingCheckBoxes;

        /// <summary>
        /// Tri-state "select all" for the visible (filtered) items: true when all are checked,
        /// false when none are, and null for a mix.
        /// </summary>
        private bool? _allChecked;

        private ObservableCollection<ItemInfo> _items;

        private System.Windows.Data.CollectionViewSource _source;

        private string _title;

        private string _filterText = string.Empty;

        /// <summary>
        /// Number of items in _items, counting filtered-out items too.
        /// </summary>
        private int _totalCount;

        private int _checkedCount;

        private long _totalSize;

        private long _checkedSize;

        private string _category = string.Empty;

        private bool _hasSizeColumn;

        private string _firstColumnHeader = string.Empty;

        private string _secondColumnHeader = string.Empty;
        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                {
                    // Goes back to the category list when this view was opened from a category;
                    // otherwise it tells the selection screen to refresh and returns there.
                    if (HasCategories)
                    {
                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                                "DigitalTracesCategories",
                                PanelAnimationInfo.Animation.Slide,
                                PanelAnimationInfo.Direction.Downwards,
                                0.25,
                                1.0,
                                0.5);
                    }
                    else
                    {
                        Messenger.Default.Send(new TracesSelectUpdateMessage() { Cleaner = this.Cleaner });
                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                                "SelectDigitalTraces",
                                PanelAnimationInfo.Animation.Slide,
                                PanelAnimationInfo.Direction.Downwards,
                                0.25,
                                1.0,
                                0.5);
                    }
                });
            }
        }

        public ICommand ResetCommand
        {
            get
            {
                return GetCommand("ResetCommand", () =>
                {
                    MixpanelService.SendClickEvent(new MixpanelEventSectionArgs()
                        {
                            Section = "digital traces reset items"
                        });
                    // Before items arrive, or after OnHideView, there is no view to reset.
                    if (Source == null || Source.View == null)
                    {
                        return;
                    }

                    _settingCheckBoxes = true;
                    // The service gets the category and the filter text along with the cleaner;
                    // locally only the items visible in the view are reset to their Default.
                    CleanerItemsService.ResetAllItemsToDefault(new CleanerItemCheckAllArgs() { Cleaner = this.Cleaner, Category = Category, Filter = this.FilterText });

                    foreach (object item in Source.View)
                    {
                        ((ItemInfo)item).IsChecked = ((ItemInfo)item).Default;
                    }

                    _settingCheckBoxes = false;
                    UpdateCheckedValues();
                });
            }
        }

        public ICommand CheckCommand
        {
            get
            {
                return GetCommand<object>("CheckCommand", (obj) =>
                    {
                        ItemInfo item = obj as ItemInfo;
                        if (item == null)
                        {
                            return;
                        }

                        // Only the service is told here. Local totals follow through
                        // Item_PropertyChanged, since this IsChecked change happens outside a bulk
                        // update.
                        CleanerItemsService.CheckResultItem(new CleanerItemCheckArgs() { Cleaner = this.Cleaner, ItemId = item.Id, Value = item.IsChecked });
                    });
            }
        }

        [Dependency]
        public ICleanerItemsServiceClient CleanerItemsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        /// <summary>
        /// Bound to the "select all" checkbox. Null from a tri-state cycle is turned into false by
        /// assigning again, which unchecks all visible items.
        /// </summary>
        public bool? AllChecked
        {
            get
            {
                return _allChecked;
            }
            set
            {
                _allChecked = value;

                if (value != null)
                {
                    CheckAll(value.Value);
                }
                else
                {
                    AllChecked = false;
                    return;
                }

                Update("AllChecked");
            }
        }

        public System.Windows.Data.CollectionViewSource Source
        {
            get
            {
                return _source;
            }
        }

        /// <summary>
        /// Changing the text re-runs Collection_Filter and recomputes AllChecked for the new
        /// visible set. Totals stay as they are because they count every item.
        /// </summary>
        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                _filterText = value;
                Update("FilterText");

                if (_source != null)
                {
                    _source.View.Refresh();
                    UpdateAllChecked();
                }
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
                Update("Title");
            }
        }

        public string TotalCount
        {
            get
            {
                return string.Format(Localization.DigitalTracesCategoriesSelected, _totalCount);
            }
        }

        public string CheckedCount
        {
            get
            {
                return string.Format(Localization.DigitalTracesSelectedCount, _checkedCount);
            }
        }

        public string TotalSize
        {
            get
            {
                return string.Format(
                        Localization.DigitalTracesCategoriesSize,
                        new FileSizeConverter().Convert(_totalSize, typeof(long), null, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public long CheckedSize
        {
            get
            {
                return _checkedSize;
            }
            set
            {
                _checkedSize = value;
                Update("CheckedSize");
            }
        }

        /// <summary>
        /// Set from the initialize message and sent with every service request.
        /// </summary>
        public MasterScannerScanner Cleaner { get; set; }

        /// <summary>
        /// Decides where BackCommand returns to.
        /// </summary>
        public bool HasCategories { get; set; }

        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                _category = value;
            }
        }

        public bool HasSizeColumn
        {
            get
            {
                return _hasSizeColumn;
            }
            set
            {
                _hasSizeColumn = value;
                Update("HasSizeColumn");

                // Column layout listeners are raised after the property notification.
                if (ColumnsChanged != null)
                {
                    ColumnsChanged(this, new EventArgs());
                }
            }
        }

        public string FirstColumnHeader
        {
            get
            {
                return _firstColumnHeader;
            }
            set
            {
                _firstColumnHeader = value;
                Update("FirstColumnHeader");
            }
        }

        public string SecondColumnHeader
        {
            get
            {
                return _secondColumnHeader;
            }
            set
            {
                _secondColumnHeader = value;
                Update("SecondColumnHeader");
            }
        }

        public DigitalTracesResultDetailViewModel()
            : base()
        {
            Messenger.Default.Register<TracesShowDetailsInitializeMessage>(this, HandleTracesShowDetailsInitializeMessage);
        }

        /// <summary>
        /// The message-supplied Title, Cleaner, Category and HasCategories stay as they were.
        /// Category and FilterText fields are reset without change notifications, and Source is
        /// null until the next reply arrives.
        /// </summary>
        public void OnHideView()
        {
            if (_items != null)
            {
                _items.Clear();
            }
            _source = null;
            _items = null;
            _settingCheckBoxes = false;
            _totalCount = 0;
            _totalSize = 0;
            _checkedCount = 0;
            _checkedSize = 0;
            _category = string.Empty;
            _filterText = string.Empty;
            CleanerItemsService.OnResultItems -= OnResultItems;
        }

        public bool OnShowView()
        {
            // Notifications go out first so bindings pick up the cleared state from OnHideView
            // before new items arrive.
            Update("Source");
            Update("AllChecked");
            Update("TotalCount");
            Update("TotalSize");
            Update("CheckedCount");
            Update("CheckedSize");

            // The handler is attached before the query so the reply is not missed; OnHideView
            // detaches it.
            CleanerItemsService.OnResultItems += OnResultItems;

            CleanerItemsService.QueryResultItems(new CleanerCategoryArgs() { Cleaner = Cleaner, Category = this.Category });
            return true;
        }

        /// <summary>
        /// Counts only items that pass the filter. Example: 4 visible with 1 checked gives null; 0
        /// visible gives 0 == 0 and so true.
        /// </summary>
        private void UpdateAllChecked()
        {
            if (Source == null || Source.View == null)
            {
                return;
            }

            int checkedItems = 0;
            int items = 0;
            foreach (object item in Source.View)
            {
                items += 1;
                if (((ItemInfo)item).IsChecked)
                {
                    checkedItems += 1;
                }
            }

            if (items != checkedItems)
            {
                if (checkedItems == 0)
                {
                    _allChecked = false;
                }
                else
                {
                    _allChecked = null;
                }
            }
            else
            {
                _allChecked = true;
            }

            Update("AllChecked");
        }

        /// <summary>
        /// Rebuilds the totals over all items regardless of the filter; each item counts as one,
        /// and its Size counts toward the size totals. It then refreshes AllChecked from the
        /// visible items.
        /// </summary>
        private void UpdateCheckedValues()
        {
            if (_items == null)
            {
                return;
            }

            _checkedCount = 0;
            _checkedSize = 0;
            _totalCount = 0;
            _totalSize = 0;

            foreach (var item in _items)
            {
                // Removing before adding keeps exactly one handler per item across repeated calls.
                item.PropertyChanged -= Item_PropertyChanged;
                item.PropertyChanged += Item_PropertyChanged;

                _totalCount += 1;
                _totalSize += item.Size;
                if (item.IsChecked)
                {
                    _checkedCount += 1;
                    _checkedSize += item.Size;
                }
            }

            UpdateAllChecked();

            Update("TotalCount");
            Update("TotalSize");
            Update("CheckedCount");
            Update("CheckedSize");
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked" &&
                !_settingCheckBoxes)
            {
                UpdateCheckedValues();
            }
        }

        /// <summary>
        /// Matches case-insensitively by comparing upper-cased ItemName and filter. An empty filter
        /// accepts every item, and an entry that is not an ItemInfo is rejected.
        /// </summary>
        private void Collection_Filter(object sender, FilterEventArgs e)
        {
            if (string.IsNullOrEmpty(FilterText))
            {
                e.Accepted = true;
                return;
            }

            ItemInfo item = e.Item as ItemInfo;
            if (item != null &&
                item.ItemName.ToUpper().Contains(FilterText.ToUpper()))
            {
                e.Accepted = true;
                return;
            }

            e.Accepted = false;
        }

        /// <summary>
        /// Only items that pass the filter are changed locally. The request to the service carries
        /// the same category and filter text along with the value.
        /// </summary>
        private void CheckAll(bool value)
        {
            if (Source == null || Source.View == null)
            {
                return;
            }

            _settingCheckBoxes = true;

            foreach (object item in Source.View)
            {
                ((ItemInfo)item).IsChecked = value;
            }

            _settingCheckBoxes = false;
            UpdateCheckedValues();

            CleanerItemsService.CheckAllResultItems(new CleanerItemCheckAllArgs() { Cleaner = this.Cleaner, Category = Category, Filter = this.FilterText, Value = value });
        }

        public event EventHandler ColumnsChanged;

        private void OnResultItems(object sender, CleanerItemsResponse response)
        {
            // A missing reply or item list leaves the current view as it is.
            if (response == null || response.Items == null)
            {
                return;
            }

            // The reply may come from another thread; the collection and view are built on the
            // dispatcher.
            Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                {
                    HasSizeColumn = HasProperty(response.Items, "Size");
                    bool hasFileName = HasProperty(response.Items, "FileName");
                    bool hasDisplayName = HasProperty(response.Items, "DisplayName");

                    // "File name" is shown only when FileName is present and DisplayName is
                    // absent; the second header is Path whenever FileName is present, otherwise
                    // Location. Example: keys FileName and DisplayName give Entry and Path.
                    FirstColumnHeader = hasFileName && !hasDisplayName?
                        Localization.DigitalTracesFileName :
                        Localization.DigitalTracesEntry;
                    SecondColumnHeader = hasFileName? Localization.DigitalTracesPath: Localization.DigitalTracesLocation;

                    // A new collection and view replace the old ones on each reply instead of
                    // being updated in place.
                    _items = new ObservableCollection<ItemInfo>();
                    foreach (var item in response.Items)
                    {
                        _items.Add(ToItemInfo(item));
                    }

                    _source = new CollectionViewSource();
                    _source.Source = _items;
                    _source.Filter += Collection_Filter;

                    Update("Source");

                    UpdateCheckedValues();
                });
        }

        /// <summary>
        /// Looks only at the first item's keys to decide for the whole list; a null or empty list
        /// gives false.
        /// </summary>
        private bool HasProperty(System.Collections.Generic.List<DictionaryResponse> items, string propertyName)
        {
            if (items == null ||
                items.Count == 0)
            {
                return false;
            }

            return items.First().Dictionary.Any(c => c.Key == propertyName);
        }

        /// <summary>
        /// Builds an ItemInfo from its key/value pairs and ignores unknown keys. Casts and Parse
        /// throw on values of the wrong type.
        /// </summary>
        private ItemInfo ToItemInfo(DictionaryResponse res)
        {
            var info = new ItemInfo();
            foreach (var item in res.Dictionary)
            {
                switch (item.Key)
                {
                    case "Id":
                        info.Id = Int32.Parse(item.Value.ToString());
                        break;
                    case "Checked":
                        info.IsChecked = (bool)item.Value;
                        break;
                    case "DefaultValue":
                        info.Default = (bool)item.Value;
                        break;
                    case "FileName":
                        // FileName fills ItemName only if nothing has set it yet, while
                        // DisplayName and ItemName always overwrite it. A display name therefore
                        // wins over a file name whatever order the keys come in.
                        if (!string.IsNullOrWhiteSpace(info.ItemName))
                        {
                            break;
                        }
                        info.ItemName = item.Value.ToString();
                        break;
                    case "DisplayName":
                        info.ItemName = item.Value.ToString();
                        break;
                    case "Path":
                        info.Location = item.Value.ToString();
                        break;
                    case "Size":
                        info.Size = Int64.Parse(item.Value.ToString());
                        break;
                    case "ItemName":
                        info.ItemName = item.Value.ToString();
                        break;
                    case "Location":
                        info.Location = item.Value.ToString();
                        break;
                }
            }

            // Names starting with "cat" in any case are localization ids and are replaced by their
            // text, looked up in upper case.
            if (info.ItemName != null &&
                info.ItemName.StartsWith("cat", StringComparison.InvariantCultureIgnoreCase))
            {
                info.ItemName = LocalizationHelper.TextFromId(info.ItemName.ToUpper());
            }

            return info;
        }

        /// <summary>
        /// Only stores the values; the query with them happens in OnShowView.
        /// </summary>
        private void HandleTracesShowDetailsInitializeMessage(TracesShowDetailsInitializeMessage msg)
        {
            this.Title = msg.Title;
            this.Cleaner = msg.Cleaner;
            this.HasCategories = msg.HasCategories;
            this.Category = msg.Category;
        }
    }
}
