/*
 * Shows the result categories of one scan as a checklist with per-category and overall counts and
 * sizes, and keeps the cleaner service in step with what the user ticks.
 * TracesShowCategoriesInitializeMessage supplies the Cleaner and Title. OnShowView subscribes to
 * OnResultCategories before it queries, and each reply rebuilds CategoryInfos on the dispatcher.
 * UpdateCheckedValues then recomputes the totals and the tri-state AllChecked value, and hooks
 * each item's PropertyChanged. Bulk changes set _settingCheckBoxes so that the per-item handler
 * does not recompute once per item.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Dalrotia.PrivacyPal.Core.Contracts;
    using Dalrotia.PrivacyPal.Core.Host;
    using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.Infrastructure.Presentation;
    using Dalrotia.PrivacyPal.UI.Common;
    using Dalrotia.PrivacyPal.UI.Resources.Text;
    using Localization = Dalrotia.PrivacyPal.UI.Resources.Text.Localization; // not System.Windows.Localization
    using Dalrotia.PrivacyPal.UI.Styles;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.UI.ViewModels.Utilities;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Unity;

    public class DigitalTracesCategoriesViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Tri-state "select all" value: true when every category is checked, false when no checked
        /// items are counted, and null for a mix.
        /// </summary>
        private bool? _allChecked;

        /// <summary>
        /// Sum of TotalCount over all categories, rebuilt by UpdateCheckedValues.
        /// </summary>
        private long _totalCount;

        /// <summary>
        /// Sum of CheckedCount over checked categories only, so a checked category with zero items
        /// adds nothing.
        /// </summary>
        private long _checkedCount;

        private long _totalSize;

        private long _checkedSize;

        private bool _hasSizeColumn;

        /// <summary>
        /// True while many IsChecked values are written in a loop; Item_PropertyChanged skips its
        /// recompute then, and UpdateCheckedValues runs once afterwards.
        /// </summary>
        private bool _settingCheckBoxes;

        public ICommand BackCommand
        {
            get
            {
                return GetCommand("GotItCommand", () =>
                    {
                        // Tells the selection screen to refresh for this cleaner before the view
                        // switches back to it.
                        Messenger.Default.Send(new TracesSelectUpdateMessage() { Cleaner = this.Cleaner });

                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                                "SelectDigitalTraces",
                                PanelAnimationInfo.Animation.Slide,
                                PanelAnimationInfo.Direction.Downwards,
                                0.25,
                                1.0,
                                0.5);
                    });
            }
        }

        public ICommand OpenDetailsCommand
        {
            get
            {
                return GetCommand<object>("OpenDetailsCommand", (obj) =>
                    {
                        MixpanelService.SendClickEvent(new MixpanelEventSectionArgs()
                            {
                                Section = "digital traces edit items"
                            });
                        CategoryInfo category = obj as CategoryInfo;
                        if (category == null)
                        {
                            return;
                        }

                        // The resolved instance is not used here. Resolving gives the container
                        // the chance to construct the detail view model, whose constructor
                        // registers for the message sent next.
                        Container.Resolve<object>("DigitalTracesResultDetailViewModel");

                        // The detail title joins this view's title and the category title with the
                        // localized separator.
                        Messenger.Default.Send(
                            new TracesShowDetailsInitializeMessage()
                                {
                                    Title = this.Title + Localization.ResultCategorySeparator + category.Title,
                                    Cleaner = this.Cleaner,
                                    HasCategories = true,
                                    Category = category.Category
                                });

                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                                "DigitalTracesResultDetail",
                                PanelAnimationInfo.Animation.Slide,
                                PanelAnimationInfo.Direction.Downwards,
                                0.25,
                                1.0,
                                0.5);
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
                                Section = "digital traces reset categories"
                            });
                        // The flag is raised before the service reset and the local loop, so that
                        // each IsChecked write below does not trigger a full recompute.
                        _settingCheckBoxes = true;
                        CleanerItemsService.ResetAllItemsToDefault(new CleanerItemCheckAllArgs() { Cleaner = Cleaner });
                        CleanerItemsService.QueryResultCategories(new CleanerQueryCategoriesArgs() { Cleaner = Cleaner });

                        // Local checkboxes return to each category's Default; the service has been
                        // told to reset and to query again, and any reply comes through
                        // OnResultCategories.
                        foreach (var category in CategoryInfos)
                        {
                            category.IsChecked = category.Default;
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
                        CategoryInfo category = obj as CategoryInfo;
                        if (category == null)
                        {
                            return;
                        }

                        // Sends the category's current IsChecked to the service, which the binding
                        // has already changed by the time the command runs.
                        CleanerItemsService.CheckResultCategory(new CleanerCategoryCheckArgs() { Cleaner = Cleaner, Category = category.Category, Value = category.IsChecked });

                        // With the whole category on or off, the checked count is either all of
                        // its items or none. For example, TotalCount 12 checked gives CheckedCount
                        // 12, and unchecked gives 0.
                        category.CheckedCount = category.IsChecked? category.TotalCount: 0;
                        UpdateCheckedValues();
                    });
            }
        }

        [Dependency]
        public ICleanerItemsServiceClient CleanerItemsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public ObservableCollection<CategoryInfo> CategoryInfos { get; set; }

        /// <summary>
        /// Bound to the "select all" checkbox. A tri-state checkbox cycling to null is turned into
        /// false by assigning AllChecked again, which unchecks everything and raises the
        /// notification in that nested call.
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

        public string Title
        {
            get;
            set;
        }

        public string TotalCount
        {
            get
            {
                // Formats the count with a localized pattern; the summed count is used as is.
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
                // Size is turned into readable text with FileSizeConverter under the invariant
                // culture, then placed into the localized pattern.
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

        public bool HasSizeColumn
        {
            get
            {
                return _hasSizeColumn;
            }
            set
            {
                _hasSizeColumn = value;
                // Listeners of ColumnsChanged hear about the change before the property
                // notification is raised.
                if (ColumnsChanged != null)
                {
                    ColumnsChanged(this, new EventArgs());
                }

                Update("HasSizeColumn");
            }
        }

        private MasterScannerScanner Cleaner
        {
            get;
            set;
        }

        public event EventHandler ColumnsChanged;

        public DigitalTracesCategoriesViewModel()
            : base()
        {
            CategoryInfos = new ObservableCollection<CategoryInfo>();
            this.Title = Localization.DigitalTracesCategoriesTitle;
            // Registration happens in the constructor, so the message can set Cleaner and Title
            // before the view is shown.
            Messenger.Default.Register<TracesShowCategoriesInitializeMessage>(this, HandleTracesShowCategoriesInitializeMessage);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only checkbox changes outside a bulk update trigger a recompute of totals.
            if (e.PropertyName == "IsChecked" &&
                !_settingCheckBoxes)
            {
                UpdateCheckedValues();
            }
        }

        private void OnResultCategories(object sender, CleanerCategoriesResponse categories)
        {
            // Failed or empty replies leave the current list untouched.
            if (categories.Response != EResponse.Ok ||
                categories.Categories == null)
            {
                return;
            }

            // The reply may arrive off the UI thread, so the bound collection is changed on the
            // dispatcher.
            Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                {
                    if (CategoryInfos == null)
                    {
                        CategoryInfos = new ObservableCollection<CategoryInfo>();
                    }
                    else
                    {
                        CategoryInfos.Clear();
                    }

                    // Column visibility is set before items are added, so the view knows the
                    // layout for the new rows.
                    HasSizeColumn = HasSizeProperty(categories);

                    foreach (var category in categories.Categories)
                    {
                        CategoryInfos.Add(ToCategoryInfo(category));
                    }

                    UpdateCheckedValues();
                });
        }

        /// <summary>
        /// Only the first category's keys are inspected: if it has a "Size" entry the size column
        /// is shown for all of them. An empty list gives false.
        /// </summary>
        private bool HasSizeProperty(CleanerCategoriesResponse categories)
        {
            if (categories == null ||
                categories.Categories == null)
            {
                return false;
            }

            if (categories.Categories.Count > 0)
            {
                return categories.Categories.First().Dictionary.Any(c => c.Key == "Size");
            }

            return false;
        }

        /// <summary>
        /// Fills a CategoryInfo from its key/value pairs and ignores unknown keys. A non-bool
        /// "Checked" or "DefaultValue" makes the cast throw, and non-numeric counts or size make
        /// Parse throw.
        /// </summary>
        private CategoryInfo ToCategoryInfo(DictionaryResponse category)
        {
            var res = new CategoryInfo();
            foreach (var item in category.Dictionary)
            {
                switch (item.Key)
                {
                    case "CategoryName":
                        // Names starting with "cat" in any case are treated as localization ids
                        // and looked up in upper case. Category keeps the raw name, because the
                        // service identifies categories by it.
                        res.Title = item.Value.ToString().StartsWith("cat", StringComparison.InvariantCultureIgnoreCase) ?
                            LocalizationHelper.TextFromId(item.Value.ToString().ToUpper()) :
                            item.Value.ToString();

                        res.Category = item.Value.ToString();
                        break;
                    case "Checked":
                        res.IsChecked = (bool)item.Value;
                        break;
                    case "DefaultValue":
                        res.Default = (bool)item.Value;
                        break;
                    case "ItemsCount":
                        res.TotalCount = Int32.Parse(item.Value.ToString());
                        break;
                    case "ItemsCheckedCount":
                        res.CheckedCount = Int32.Parse(item.Value.ToString());
                        break;
                    case "Size":
                        res.Size = Int64.Parse(item.Value.ToString());
                        break;
                }
            }

            return res;
        }

        private void HandleTracesShowCategoriesInitializeMessage(TracesShowCategoriesInitializeMessage msg)
        {
            this.Cleaner = msg.Cleaner;
            // A blank title in the message falls back to the default localized title.
            this.Title = string.IsNullOrWhiteSpace(msg.Title) ?
                    Localization.DigitalTracesCategoriesTitle :
                    msg.Title;
            Update("Title");
        }

        public bool OnShowView()
        {
            // The handler is attached before the query so the reply is not missed.
            CleanerItemsService.OnResultCategories += OnResultCategories;
            CleanerItemsService.QueryResultCategories(new CleanerQueryCategoriesArgs() { Cleaner = Cleaner });
            return true;
        }

        public void OnHideView()
        {
            // Detaching stops replies that come after the view is hidden from refilling the list;
            // clearing leaves it empty for the next show.
            CleanerItemsService.OnResultCategories -= OnResultCategories;
            if (CategoryInfos != null)
            {
                CategoryInfos.Clear();
            }
        }

        private void UpdateCheckedValues()
        {
            if (CategoryInfos == null)
            {
                return;
            }

            // Totals are reset and rebuilt from scratch on every call, so they always reflect the
            // current collection.
            _checkedCount = 0;
            _checkedSize = 0;
            _totalCount = 0;
            _totalSize = 0;
            int items = 0;

            foreach (var item in CategoryInfos)
            {
                // Removing before adding keeps exactly one subscription per item, however often
                // this method runs.
                item.PropertyChanged -= Item_PropertyChanged;
                item.PropertyChanged += Item_PropertyChanged;

                _totalCount += item.TotalCount;
                _totalSize += item.Size;

                if (item.IsChecked)
                {
                    items += 1;

                    _checkedCount += item.CheckedCount;
                    _checkedSize += item.Size;
                }
            }

            // Example: 3 categories with 2 checked holding 5 and 0 items gives items 2 and
            // _checkedCount 5, so the result is null (mixed). An empty list gives 0 == 0 and so
            // true.
            if (CategoryInfos.Count != items)
            {
                if (_checkedCount == 0)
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

            // The backing fields were set directly, so each bound property is notified here.
            Update("AllChecked");
            Update("TotalCount");
            Update("TotalSize");
            Update("CheckedCount");
            Update("CheckedSize");
        }

        /// <summary>
        /// Updates every category locally with the flag raised, recomputes once, and then sends one
        /// check-all request to the service.
        /// </summary>
        private void CheckAll(bool value)
        {
            if (CategoryInfos == null)
            {
                return;
            }
            _settingCheckBoxes = true;

            foreach (var item in CategoryInfos)
            {
                item.IsChecked = value;
                item.CheckedCount = item.IsChecked ? item.TotalCount :0;
            }

            _settingCheckBoxes = false;
            UpdateCheckedValues();

            CleanerItemsService.CheckAllResultCategories(new CleanerCategoryCheckAllArgs() { Cleaner = Cleaner, Value = value });
        }
    }
}
