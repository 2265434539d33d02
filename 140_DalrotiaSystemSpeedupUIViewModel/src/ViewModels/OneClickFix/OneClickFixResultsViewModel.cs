/*
 * Shows the summary of one-click-fix scan results. A background task asks the result items service
 * for categories and waits up to twenty seconds for the OnQueryCategoriesFinished callback. Each
 * result category becomes one top-level AdvancedCleanerCategory whose counts, sizes and check
 * state are rolled up from its subcategories. FoundItems, SelectedItems and TextFoundItems are
 * recomputed from Items, and check changes are sent back to the service. Messenger messages link
 * the view to the rest of the UI: selection deltas adjust the counts, a clean message empties the
 * view so the next OnShowView queries again, and a license refresh toggles the pro badge.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.OneClickFix
{
    public class OneClickFixResultsViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Cancels the background task started by InitializeView when CleanupView runs. It is null
        /// until the view is first initialized.
        /// </summary>
        private CancellationTokenSource _initializeViewCancellationToken;
        /// <summary>
        /// Signalled by OnQueryCategoriesFinished so the blocked GetItems call can stop waiting. A
        /// new event is created for each query.
        /// </summary>
        private ManualResetEvent _queryCategoriesFinishedEvent;
        /// <summary>
        /// These four fields hold totals over Items: the count and byte size of all found items and
        /// of the selected ones. The public properties decide from them whether to report counts or
        /// sizes.
        /// </summary>
        private long _foundItems;
        private long _foundItemsSize;
        private long _selectedItems;
        private long _selectedItemsSize;

        /// <summary>
        /// Clicked a category label; show detailed results.
        /// </summary>
        public ICommand DetailsCommand
        {
            get
            {
                // The command parameter is the clicked category. Its ids and icon are passed on to
                // the detailed results view.
                return GetCommand<AdvancedCleanerCategory>(
                    "DetailsCommand", 
                    (category) =>
                    {
                        // Locked categories do not open their details. The click is logged as an
                        // upgrade click and the upgrade prompt is shown instead.
                        if (category.ShowProBadge)
                        {
                            MixpanelHelper.SendUpgradeClickEvent(this.MixpanelService, "OneClickFixResults");

                            Messenger.Default.Send<ShowUpgradeNowMessage>(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ShowScannerResults });

                            return;
                        }

                        ((MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                            "DetailedResultsList",
                            PanelAnimationInfo.Animation.SlideAndFade,
                            PanelAnimationInfo.Direction.Left,
                            0.5,
                            0,
                            0.5,
                            true,
                            true,
                            true);

                        // Show detailed results view.
                        Messenger.Default.Send<ShowScannerCategoryResultsMessage>(new ShowScannerCategoryResultsMessage
                            {
                                PreviousViewKey = "OneClickFixResults",
                                Category = category.CategoryId,
                                Subcategory = category.SubcategoryId,
                                DisableList = category.ShowProBadge,
                                Icon = category.Icon
                            });
                    });
            }
        }

        /// <summary>
        /// Return to summary view.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return GetCommand(
                    "BackCommand",
                    () =>
                    {
                        ((MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                            "OneClickFixResultsOverview",
                            PanelAnimationInfo.Animation.SlideAndFade,
                            PanelAnimationInfo.Direction.Right,
                            0.5,
                            0,
                            0.5,
                            true,
                            true,
                            true);
                    });
            }
        }

        /// <summary>
        /// Main top checkbox; update the selected items.
        /// </summary>
        public ICommand CheckCommand
        {
            get
            {
                // Runs after the top checkbox toggles. Totals are recomputed from Items, which
                // also refreshes whether StartOptimize can execute.
                return GetCommand("CheckCommand", () =>
                    {
                        UpdateSelectedItems();
                    });
            }
        }

        /// <summary>
        /// Same upgrade path as a locked category in DetailsCommand, but it takes no category
        /// parameter.
        /// </summary>
        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand(
                    "ProBadgeCommand",
                    () =>
                    {
                        MixpanelHelper.SendUpgradeClickEvent(this.MixpanelService, "OneClickFixResults");

                        Messenger.Default.Send<ShowUpgradeNowMessage>(new ShowUpgradeNowMessage
                        {
                            Origin = ShowUpgradeNowMessageOrigin.ShowScannerResults
                        });
                    }
                );
            }
        }

        public ICommand StartOptimize
        {
            get
            {
                // The command is enabled only while _selectedItems is above zero.
                // UpdateSelectedItems calls UpdateCommand for it whenever that count is
                // recomputed.
                return GetCommand(
                    "StartOptimize",
                    () =>
                    {

                        // Optimization is refused when less memory is free than the
                        // OneHundredFiftyMegabyte threshold. The user gets a low-memory warning
                        // and no view change or message follows.
                        if (!MemoryUsage.Available(MemoryUsage.OneHundredFiftyMegabyte))
                        {
                            MemoryUsage.ShowLowMemoryWarning(this.Container, "optimize");
                            return;
                        }

                        // After the click event is logged, the optimizing view model is told where
                        // to return, the optimizing view is shown, and ScannerResultsCleanMessage
                        // is sent. This class receives that message too and runs CleanupView, so
                        // Items is empty and the next OnShowView queries results again.
                        MixpanelHelper.SendClickEvent(this.MixpanelService, "one click fix optimize");

                        ((OneClickFixOptimizingViewModel)this.Container.Resolve<object>("OneClickFixOptimizingViewModel")).PreviousView = "OneClickFixResults";
                        ((MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                            "OneClickFixOptimizing",
                            PanelAnimationInfo.Animation.SlideAndFade,
                            PanelAnimationInfo.Direction.Left,
                            0.5,
                            0,
                            0.5,
                            true,
                            true,
                            true);

                        // start optimizing.
                        Messenger.Default.Send<ScannerResultsCleanMessage>(new ScannerResultsCleanMessage());

                    },
                    () => _selectedItems > 0
                    );
            }
        }

        /// <summary>
        /// Subscribes to scroll-reset, selection-delta, clean and settings-refresh messages through
        /// the default Messenger.
        /// </summary>
        public OneClickFixResultsViewModel()
        {
            Messenger.Default.Register<ScannerResultsResetScrollPositionMessage>(this, OnScannerResultsResetScrollPositionMessage);
            Messenger.Default.Register<ScannerResultsUpdateSelectedMessage>(this, OnScannerResultsUpdateSelectedMessage);
            Messenger.Default.Register<ScannerResultsCleanMessage>(this, OnScannerResultsCleanMessage);
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettings);
        }

        private void CleanupView()
        {
            // The token is null before the first InitializeView. Cancelling it stops a query task
            // that may still be running.
            if (_initializeViewCancellationToken != null)
            {
                _initializeViewCancellationToken.Cancel();
            }
            _foundItems = 0;
            _selectedItems = 0;

            _foundItemsSize = 0;
            _selectedItemsSize = 0;

            // Change notifications let the bound totals drop to zero at once.
            Update("FoundItems");
            Update("SelectedItems");

            // Items is cleared rather than replaced, so existing bindings to the collection keep
            // working. It is null if the view was never initialized.
            if (Items != null)
            {
                Items.Clear();
            }
        }

        /// <summary>
        /// Loads results only when Items is null or empty, so returning from the detail view keeps
        /// the current list and its check states. After CleanupView the list is empty and the query
        /// runs again. The method always returns true.
        /// </summary>
        public bool OnShowView()
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "one click fix results");

            if (Items == null
                || !Items.Any())
            {
                InitializeView();
            }

            return true;
        }

        public void OnHideView()
        {
        }

        /// <summary>
        /// These are property dependencies filled in by Unity after construction, so the
        /// constructor cannot use them.
        /// </summary>
        [Dependency] public IResultItemsServiceClient ResultItemsService { get; set; }

        [Dependency] public ILicenseServiceClient LicenseService { get; set; }

        [Dependency] public IMixpanelServiceClient MixpanelService { get; set; }

        /// <summary>
        /// A new token source is created for each run. The task fetches categories first, blocking
        /// until the callback arrives or the wait times out. It then computes found totals and
        /// selected totals, in that order, because both loops read the Items that GetItems filled.
        /// </summary>
        private void InitializeView()
        {
            _initializeViewCancellationToken = new CancellationTokenSource();

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate
                {
                    GetItems();

                    UpdateFoundItems();

                    UpdateSelectedItems();
                },
                _initializeViewCancellationToken.Token);
        }

        private void UpdateFoundItems()
        {
            // Sums over every top-level category. Example: one category with 3 items of 1,000
            // bytes and one with 2 items of 0 bytes give _foundItems 5 and _foundItemsSize 1,000.
            _foundItems = 0;
            _foundItemsSize = 0;
            foreach (AdvancedCleanerCategory element in Items)
            {
                _foundItems += element.ItemsCount;
                _foundItemsSize += element.Size;
            }

            // UseItemFormat and FoundItems both depend on whether any size was found, so both are
            // raised together with the text.
            Update("UseItemFormat");
            Update("FoundItems");
            Update("TextFoundItems");
        }

        private void UpdateSelectedItems()
        {
            _selectedItems = 0;
            _selectedItemsSize = 0;
            foreach (AdvancedCleanerCategory element in Items)
            {
                // Checked and indeterminate (null) categories both count; only an explicit false
                // is skipped. Example: a partly checked category with 4 of 10 items selected adds
                // 4.
                if (element.IsChecked != false)
                {
                    _selectedItems += element.ItemsSelected;
                    _selectedItemsSize += element.SelectedSize;
                }
            }

            Update("UseItemFormat");
            Update("SelectedItems");
            // Re-evaluates can-execute so StartOptimize becomes enabled as soon as something is
            // selected.
            UpdateCommand("CleanCommand");
            UpdateCommand("StartOptimize");
        }

        private void GetItems()
        {
            // The collection is created once and reused afterwards. Raising the Items notification
            // lets the view pick up the new instance.
            if (Items == null)
            {
                Items = new ObservableCollection<AdvancedCleanerCategory>();
                Update("Items");
            }

            // The handler is subscribed before QueryCategories is called, so a quickly raised
            // finish event is not missed.
            ResultItemsService.OnQueryCategoriesFinished += OnQueryCategoriesFinished;

            // Created before the query so the handler always has an event to set.
            _queryCategoriesFinishedEvent = new ManualResetEvent(false);

            var response = ResultItemsService.QueryCategories(new QueryCategoriesArgs
                {
                    Mode = MasterScannerMode.Full
                });
            // If the host does not answer OK, the handler is removed and Items stays as it was.
            if (response.Response != EResponse.OK)
            {
                Log.Error(LogModule.All, "Cannot query categories from host");
                ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;
                return;
            }

            // Blocks this background task for up to 20,000 ms. On timeout the handler is removed,
            // so a late answer no longer reaches OnQueryCategoriesFinished. Either way the method
            // returns, and its callers compute totals from whatever Items holds.
            if (!_queryCategoriesFinishedEvent.WaitOne(20000))
            {
                ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;
            }

            Log.Verbose(LogModule.UIViewModel, $"Received {Items.Count} category items from host");
        }

        /// <summary>
        /// Returns the localized text for id plus "_DESCRIPTION". It returns null when the lookup
        /// fails or the text is only whitespace.
        /// </summary>
        private string GetDescriptionText(string id)
        {
            string text;

            if (LocalizationHelper.TextFromId(id + "_DESCRIPTION", out text)
                && !string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetDescriptionText, a found subtitle is returned even if it is empty or
        /// whitespace. It returns null only when the lookup fails.
        /// </summary>
        private string GetSubtitleText(string id)
        {
            string text;

            if (LocalizationHelper.TextFromId(id + "_SUBTITLE", out text))
            {
                return text;
            }

            return null;
        }

        private void OnQueryCategoriesFinished(object sender, List<ResultCategory> resultCategories)
        {
            // The handler detaches itself first, so one subscription handles one answer.
            ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;

            if (resultCategories != null)
            {
                List<AdvancedCleanerCategory> newItems = new List<AdvancedCleanerCategory>();

                // Trial mode is read once per answer. In trial mode the application junk category
                // is locked behind the pro badge.
                bool trialMode = !this.ScannerFullMode();

                foreach (ResultCategory resultCategory in resultCategories)
                {
                    // Categories with subcategories get rolled-up totals. Categories without them
                    // are added as empty, unchecked entries.
                    if (resultCategory.Subcategories != null && resultCategory.Subcategories.Any())
                    {
                        ObservableCollection<AdvancedCleanerCategory> subcategoryItems = new ObservableCollection<AdvancedCleanerCategory>();

                        foreach (ResultSubcategory resultSubcategory in resultCategory.Subcategories)
                        {
                            var category = new AdvancedCleanerCategory
                                               {
                                                   CategoryId = resultSubcategory.Category,
                                                   SubcategoryId = resultSubcategory.Subcategory,
                                                   ItemsCount = resultSubcategory.ItemsCount,
                                                   ItemsSelected = resultSubcategory.ItemsChecked,
                                                   Size = resultSubcategory.ItemsSize,
                                                   SelectedSize = resultSubcategory.ItemsCheckedSize,
                                                   IsChecked = resultSubcategory.Checked,
                                                   HasSize = resultSubcategory.ItemsSize > 0
                                               };
                            // Subcategory entries report their own check changes. They are not
                            // added to Items, so IsCheckedChanged sends these as subcategory
                            // changes.
                            category.IsCheckedChanged += IsCheckedChanged;
                            subcategoryItems.Add(category);
                        }

                        // Parent figures are plain sums. Example: subcategories of 100 and 300
                        // bytes with 1 and 2 items give Size 400 and ItemsCount 3.
                        long totalSize = subcategoryItems.Sum(item => item.Size);
                        long totalItemsCount = subcategoryItems.Sum(item => item.ItemsCount);
                        long totalItemsSelected = subcategoryItems.Sum(item => item.ItemsSelected);
                        long totalSelectedSize = subcategoryItems.Sum(item => item.SelectedSize);

                        // The check state has three values: true when every subcategory is
                        // checked, false when none is, and null otherwise. Example: 2 of 3 checked
                        // gives null. The two tests cannot both hold, because the list has at
                        // least one entry here.
                        bool? totalIsChecked = null;
                        if (subcategoryItems.Count == subcategoryItems.Count(item => item.IsChecked == true))
                        {
                            totalIsChecked = true;
                        }
                        if (subcategoryItems.Count(item => item.IsChecked == true) == 0)
                        {
                            totalIsChecked = false;
                        }
                        // In trial mode the locked category is shown unchecked, whatever its
                        // subcategories say.
                        if (trialMode &&
                            resultCategory.CategoryName.Equals("STR_CAT_APPLICATION_JUNK"))
                        {
                            totalIsChecked = false;
                        }
                            
                        AdvancedCleanerCategory parentCategory = new AdvancedCleanerCategory
                                                                           {
                                                                               CategoryId = resultCategory.CategoryName,
                                                                               SubcategoryId = resultCategory.CategoryName,
                                                                               Icon = LocalizationHelper.TextIconFromId(resultCategory.CategoryName),
                                                                               Title = LocalizationHelper.TextFromId(resultCategory.CategoryName),
                                                                               Subtitle = this.GetSubtitleText(resultCategory.CategoryName),
                                                                               Description = this.GetDescriptionText(resultCategory.CategoryName),
                                                                               IsChecked = totalIsChecked,
                                                                               HasSize = totalSize > 0,
                                                                               Size = totalSize,
                                                                               ItemsCount = totalItemsCount,
                                                                               ItemsSelected = totalItemsSelected,
                                                                               SelectedSize = totalSelectedSize,
                                                                               ShowProBadge = trialMode && resultCategory.CategoryName.Equals("STR_CAT_APPLICATION_JUNK")
                                                                           };
                        // Top-level entries go into Items, so their check changes reach the
                        // service as whole-category changes.
                        parentCategory.IsCheckedChanged += IsCheckedChanged;
                        newItems.Add(parentCategory);
                    }
                    else
                    {
                        // category is empty
                        newItems.Add(new AdvancedCleanerCategory
                            {
                                CategoryId = resultCategory.CategoryName,
                                SubcategoryId = resultCategory.CategoryName,
                                Icon = LocalizationHelper.TextIconFromId(resultCategory.CategoryName),
                                ItemsCount = 0,
                                ItemsSelected = 0,
                                Size = 0,
                                SelectedSize = 0,
                                Title = LocalizationHelper.TextFromId(resultCategory.CategoryName),
                                IsChecked = false,
                                Subtitle = string.Empty,
                                ShowProBadge = trialMode && resultCategory.CategoryName.Equals("STR_CAT_APPLICATION_JUNK")
                            });
                    }
                }

                // The entries are added in one batch through the dispatcher resolved from the
                // container, so the observable collection changes on the dispatcher thread and not
                // on the callback thread.
                Container.Resolve<Dispatcher>().Invoke(() => Items.AddRange(newItems));
            }

            // Set even when the answer is null, so GetItems stops waiting instead of running into
            // the timeout.
            _queryCategoriesFinishedEvent.Set();
        }

        private void IsCheckedChanged(AdvancedCleanerCategory sender)
        {
            // An indeterminate state is not sent to the service; only a definite true or false is
            // forwarded.
            if (!sender.IsChecked.HasValue)
            {
                // no bulk checking action that goes into intermediate state
                return;
            }

            // A sender found in Items is a top-level category; any other sender is treated as a
            // subcategory. Each service call runs on a task whose name combines the method name,
            // the ids and the new value.
            if (Items.Contains(sender))
            {
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name + sender.CategoryId + sender.IsChecked, delegate
                    {
                        ResultItemsService.SetCategoryChecked(new SetCategoryCheckedArgs
                        {
                            Category = sender.CategoryId,
                            Value = (bool)sender.IsChecked
                        });
                    });
            }
            else
            {
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name + sender.CategoryId + sender.SubcategoryId + sender.IsChecked, delegate
                    {
                        ResultItemsService.SetSubcategoryChecked(new SetCategoryCheckedArgs
                        {
                            Category = sender.CategoryId,
                            Subcategory = sender.SubcategoryId,
                            Value = (bool)sender.IsChecked
                        });
                    });
            }
        }

        private void OnScannerResultsResetScrollPositionMessage(ScannerResultsResetScrollPositionMessage msg)
        {
            // Incrementing gives each reset message a new value and a change notification, even
            // when several arrive in a row.
            ItemsScrollPosition++;
            Update("ItemsScrollPosition");
        }

        /// <summary>
        /// Gets fired when a subcategory gets (un)checked.
        /// </summary>
        /// <param name="msg"></param>
        private void OnScannerResultsUpdateSelectedMessage(ScannerResultsUpdateSelectedMessage msg)
        {
            // Messages flagged IsPowerCleaner are ignored by this view.
            if (msg.IsPowerCleaner)
            {
                return;
            }

            // Both ids must match. Top-level entries carry the category name as both ids, so a
            // message for a whole category must use that name for Category and Subcategory.
            var category = Items.FirstOrDefault(item => item.CategoryId == msg.Category && item.SubcategoryId == msg.Subcategory);
            if (category == null)
            {
                Log.Error(LogModule.UIViewModel, string.Format("Can't find {0} {1}", msg.Category, msg.Subcategory));
                return;
            }

            // The message carries deltas, not totals, and they are added to the cached figures.
            // Example: ItemsSelected 10 and ChangedItems -3 give 7.
            category.ItemsSelected += msg.ChangedItems;
            category.SelectedSize += msg.ChangedSize;

            UpdateSelectedItems();
        }

        private void OnScannerResultsCleanMessage(ScannerResultsCleanMessage msg)
        {
            CleanupView();
        }

        private bool ScannerFullMode()
        {
            // Full mode means the license reports ScannerFullMode as Available. Any other
            // availability counts as trial mode.
            return LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = LicenseFeature.ScannerFullMode }).Available == LicenseFeatureAvailable.Available;
        }

        /// <summary>
        /// Gets fired when the license settings get refreshed.
        /// </summary>
        private void OnRefreshSettings(RefreshSettingsMessage msg)
        {
            // Only license refreshes are handled; other settings names are ignored.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                // There is nothing to update before results exist. Entries created later read the
                // license themselves in OnQueryCategoriesFinished.
                if (Items == null || !Items.Any())
                {
                    return;
                }

                bool trialMode = !ScannerFullMode();

                foreach (var item in this.Items)
                {
                    // Only the badge is recomputed; check states and totals stay as they are.
                    // Update raises the item's own change notification.
                    item.ShowProBadge = trialMode && item.CategoryId.Equals("STR_CAT_APPLICATION_JUNK");
                    item.Update("ShowProBadge");
                }
            }
        }

        public string TextFoundItems
        {
            get
            {
                // A total size of zero means only counts are known, so the no-size text is used
                // with just the count. Otherwise FileSizeConverter turns the byte total into
                // display text, which becomes the second format argument.
                if (_foundItemsSize == 0)
                {
                    return string.Format(Localization.OptimizerFoundItemsNoSize, _foundItems);
                }
                else
                {
                    FileSizeConverter converter = new FileSizeConverter();
                    object size = converter.Convert(_foundItemsSize, null, null, null);
                    return string.Format(Localization.OptimizerFoundItems, _foundItems, size);
                }
            }
        }

        public long SelectedItems
        {
            get
            {
                // Returns bytes unless items were found without any size. Example: 5 items and 0
                // bytes give the selected item count; 5 items and 2,048 bytes give the selected
                // byte size; nothing found gives 0 either way.
                if (_foundItemsSize != 0 || _foundItems == 0)
                {
                    return _selectedItemsSize;
                }
                return _selectedItems;
            }
        }

        public long FoundItems
        {
            get
            {
                // Follows the same unit rule as SelectedItems, so the two values always share a
                // unit.
                if (_foundItemsSize != 0 || _foundItems == 0)
                {
                    return _foundItemsSize;
                }
                return _foundItems;
            }
        }

        public bool UseItemFormat
        {
            get
            {
                // True exactly when SelectedItems and FoundItems return counts rather than byte
                // sizes.
                return _foundItemsSize == 0 && _foundItems != 0;
            }
        }

        public object Texts
        {
            get
            {
                // Resolved from the container on every read.
                return Container.Resolve<Localization>();
            }
        }

        public ObservableCollection<AdvancedCleanerCategory> Items { get; set; }

        /// <summary>
        /// Used only as a change counter by OnScannerResultsResetScrollPositionMessage.
        /// </summary>
        public int ItemsScrollPosition { get; set; }
    }
}
