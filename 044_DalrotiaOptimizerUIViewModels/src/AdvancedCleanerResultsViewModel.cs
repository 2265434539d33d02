/*
 * Shows the advanced cleaner's scan results as a list of parent categories with nested
 * subcategories, plus found and selected totals. Showing the view starts a background task that
 * asks the result items service for categories and blocks until the service's finished event
 * fires. The first reply after a scan or cleanup builds the list; later replies only copy selected
 * counts onto the existing entries. Checkbox changes go back to the service on background tasks.
 * Messenger messages adjust selection counts, move scrolling, or clear and rebuild the view, all
 * through the shared `_firstShowAfterScan` flag, `Items` and the four counters.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    // Using
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Threading;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Windows.Input;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.Infrastructure.Presentation;
    using Dalrotia.Optimizer.UI.Common;
    using Dalrotia.Optimizer.UI.Common.Messaging;
    using Dalrotia.Optimizer.UI.Styles.Standard;

    using Microsoft.Practices.Unity;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.UI.Resources.Text;

    using Microsoft.Practices.Prism;

    using GlobalDefinitions = Dalrotia.Optimizer.Core.Common.Library.GlobalDefinitions;

    public class AdvancedCleanerResultsViewModel : ViewModel2, IViewModelEvents
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedCleanerResultsViewModel" /> class.
        /// </summary>
        public AdvancedCleanerResultsViewModel()
        {
            // Register the messages
            Dalrotia.Optimizer.UI.Common.Messenger.Default.Register<ScannerResultsResetScrollPositionMessage>(this, OnScannerResultsResetScrollPositionMessage);

            Dalrotia.Optimizer.UI.Common.Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettings);

            // A rebuild only raises the flag and empties the list, so the next category reply
            // builds entries from scratch.
            Dalrotia.Optimizer.UI.Common.Messenger.Default.Register<ScannerResultsRebuild>(this, OnRebuildResult);

            // Sent with deltas rather than absolute values; the handler adds them to the matching
            // parent and child entries.
            Dalrotia.Optimizer.UI.Common.Messenger.Default.Register<ScannerResultsUpdateSelectedMessage>(this, OnScannerResultsUpdateSelectedMessage);

            // Cancel and Clean send this same message; the handler stops any mixed-type check and
            // resets the view.
            Dalrotia.Optimizer.UI.Common.Messenger.Default.Register<ScannerResultsCleanMessage>(this, OnScannerResultsCleanMessage);
        }

        #endregion
        #region Dependencies

        /// <summary>
        /// Unity fills these `[Dependency]` properties after the constructor runs, so the
        /// constructor must not use them.
        /// </summary>
        [Dependency]
        public IResultItemsServiceClient ResultItemsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        #endregion
        #region Properties

        /// <summary>
        /// With no byte size known, only the count is formatted; otherwise the count is shown with
        /// a size text from `FileSizeConverter`.
        /// </summary>
        public string TextFoundItems
        {
            get
            {
                if (_foundItemsSize == 0)
                {
                    return string.Format(Localization.CleanerFoundItemsNoSize, _foundItems);
                }

                var converter = new FileSizeConverter();
                var size = converter.Convert(_foundItemsSize, null, null, null);

                return string.Format(Localization.CleanerFoundItems, _foundItems, size);
            }
        }

        /// <summary>
        /// Holds bytes unless the results have items but no size, in which case it holds the item
        /// count. For example, 12 items and 0 bytes gives 12, 12 items and 2048 bytes gives 2048,
        /// and 0 and 0 gives 0.
        /// </summary>
        public long FoundItems
        {
            get
            {
                if (_foundItemsSize != 0 || _foundItems == 0)
                {
                    return _foundItemsSize;
                }

                return _foundItems;
            }
        }

        /// <summary>
        /// The unit is chosen from the found totals, not the selected ones, so `FoundItems` and
        /// `SelectedItems` are always in the same unit.
        /// </summary>
        public long SelectedItems
        {
            get
            {
                if (_foundItemsSize != 0 || _foundItems == 0)
                {
                    return _selectedItemsSize;
                }

                return _selectedItems;
            }
        }
        /// <summary>
        /// True exactly when `FoundItems` and `SelectedItems` hold counts rather than bytes.
        /// </summary>
        public bool UseItemFormat
        {
            get
            {
                return _foundItemsSize == 0 && _foundItems != 0;
            }
        }

        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        public ObservableCollection<AdvancedCleanerCategory> Items { get; set; }

        public int ItemsScrollPosition { get; set; }

        /// <summary>
        /// The license service is asked on every read; `OnRefreshSettings` raises a change for this
        /// property when the license changes.
        /// </summary>
        public bool OptimizeFeatureEnabled
        {
            get
            {
                return LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.CleanAdvanced }).Available == LicenseFeatureAvailable.Available;
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// Switches the main content to the detail list, then sends the chosen category and
        /// subcategory along with the key of this view to return to. The detail list is disabled
        /// when the advanced-clean feature is unavailable.
        /// </summary>
        public ICommand DetailsCommand
        {
            get
            {
                return GetCommand<AdvancedCleanerCategory>("DetailsCommand", (category) =>
                {
                    var viewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    
                    viewModel.SetContentView("DetailedResultsList", PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Right, 0.5);

                    // Display the results
                    Dalrotia.Optimizer.UI.Common.Messenger.Default.Send(new ShowScannerCategoryResultsMessage { PreviousViewKey = "AdvancedCleanerResults", Category = category.CategoryId, Subcategory = category.SubcategoryId, DisableList = !ShowDetailResults(), Icon = category.Icon });
                });
            }
        }

        /// <summary>
        /// Goes back to the cleaner start view, then sends the clean message, which empties this
        /// view's list and counters.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    var mainViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    mainViewModel.SetContentView("AdvancedCleaner", PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Left, false);

                    Dalrotia.Optimizer.UI.Common.Messenger.Default.Send(new ScannerResultsCleanMessage());
                });
            }
        }

        /// <summary>
        /// Without the advanced-clean feature this shows the upgrade prompt instead of cleaning.
        /// Otherwise it tells the optimizing view where to return, switches to it and clears this
        /// view. It can run only while some entry is checked or partly checked (`IsChecked` null);
        /// `UpdateSelectedItems` re-evaluates this.
        /// </summary>
        public ICommand CleanCommand
        {
            get
            {
                return GetCommand("CleanCommand",
                    () =>
                        {
                            if (!this.OptimizeFeatureEnabled)
                            {
                                this.ProBadgeCommand.Execute(null);
                                    
                                return;
                            }

                            var viewModel = (CleanerOptimizingViewModel)Container.Resolve<object>("CleanerOptimizingViewModel");
                            viewModel.PreviousView = "AdvancedCleanerResults";
                            
                            var mainViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                            mainViewModel.SetContentView("CleanerOptimizing", PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Right, 0.5);

                            Dalrotia.Optimizer.UI.Common.Messenger.Default.Send(new ScannerResultsCleanMessage());
                        }, () => Items != null && Items.Any(i => i.IsChecked == true || i.IsChecked == null));
            }
        }

        /// <summary>
        /// Recomputes the selected totals from the entries' current check states.
        /// </summary>
        public ICommand CheckCommand
        {
            get
            {
                return GetCommand("CheckCommand", UpdateSelectedItems);
            }
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", () => Dalrotia.Optimizer.UI.Common.Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ScannerResults }));
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Cancels any pending initialization and empties the list. It raises the flag so the next
        /// reply builds a new list, and zeroes the counters with change notifications.
        /// </summary>
        private void CleanupView()
        {
            // From now no queryCategories calls should be made
            if (_initializeViewCancellationToken != null)
            {
                _initializeViewCancellationToken.Cancel();
            }

            // Free up memory
            if (Items != null)
            {
                Items.Clear();
            }

            // Reset values
            _firstShowAfterScan = true;

            _foundItemsSize = 0;
            _foundItems = 0;
            _selectedItems = 0;
            _selectedItemsSize = 0;

            Update("FoundItems");
            Update("SelectedItems");
            Update("UseItemFormat");
        }

        /// <summary>
        /// Returning true from the show hook is kept from the interface contract.
        /// </summary>
        public bool OnShowView()
        {
            // The host is queried when nothing is shown yet to build the list, and on later shows
            // to refresh selection counts in place, keeping the current list and its scroll state.
            if (Items == null || !Items.Any() || !_firstShowAfterScan)
            {
                InitializeView();
            }

            return true;
        }

        public void OnHideView()
        {
        }

        /// <summary>
        /// A new token source is made on each call so `CleanupView` cancels only the latest
        /// initialization. The steps run in order because `GetItems` blocks until the list is built
        /// or updated, and the totals read that list.
        /// </summary>
        private void InitializeView()
        {
            _initializeViewCancellationToken = new CancellationTokenSource();

            // Start a thread to read the items
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                GetItems();
                UpdateFoundItems();
                UpdateSelectedItems();
            }, _initializeViewCancellationToken.Token);
        }

        /// <summary>
        /// Sums `ItemsCount` and `Size` over the top-level entries only, without walking into
        /// parents' children. For example, entries with 3 and 5 items and 100 and 0 bytes give 8
        /// items and 100 bytes.
        /// </summary>
        private void UpdateFoundItems()
        {
            _foundItems = 0;
            _foundItemsSize = 0;

            foreach (var item in Items)
            {
                _foundItems += item.ItemsCount;
                _foundItemsSize += item.Size;
            }

            Update("UseItemFormat");
            Update("FoundItems");
            Update("TextFoundItems");
        }

        /// <summary>
        /// Entries whose `IsChecked` is true or null (partly checked) count toward the selection;
        /// unchecked ones are skipped. `CleanCommand` is refreshed last because its can-execute
        /// test depends on these states.
        /// </summary>
        private void UpdateSelectedItems()
        {
            _selectedItems = 0;
            _selectedItemsSize = 0;

            foreach (var item in Items)
            {
                if(item.IsChecked != false)
                {
                    _selectedItems += item.ItemsSelected;
                    _selectedItemsSize += item.SelectedSize;                    
                }
            }

            Update("UseItemFormat");
            Update("SelectedItems");
            UpdateCommand("CleanCommand");
        }

        /// <summary>
        /// Creates the bound collection on first use, then queries the host and waits for
        /// `OnQueryCategoriesFinished` to fill or update it.
        /// </summary>
        private void GetItems()
        {
            if (Items == null)
            {
                Items = new ObservableCollection<AdvancedCleanerCategory>();
                Update("Items");
            }

            // Subscribing before the query lets the handler catch a reply that arrives while
            // `QueryCategories` is still returning. The handler removes itself after one reply.
            ResultItemsService.OnQueryCategoriesFinished += OnQueryCategoriesFinished;

            // The manual-reset event stays signaled after the previous reply; resetting it keeps
            // an old signal from releasing the wait below.
            _queryCategoriesFinishedEvent.Reset();

            if (ResultItemsService.QueryCategories(new QueryCategoriesArgs()).Response != EResponse.Done)
            {
                Log.Error(LogModule.All, "Cannot query categories from host");
                return;
            }

            // Waits at most 20000 ms (20 seconds) and then continues, whether or not a reply came.
            _queryCategoriesFinishedEvent.WaitOne(20000);

            Log.Verbose(LogModule.CoreAndUIExtension, string.Format("Received {0} category items from host", Items.Count));
        }

        /// <summary>
        /// Looks up the id with a "_DESCRIPTION" suffix and returns null when the text is missing
        /// or only whitespace.
        /// </summary>
        private string GetDescriptionText(string id)
        {
            var textId = id + "_DESCRIPTION";
            string text;
            return LocalizationHelper.TextFromId(textId, out text) && !String.IsNullOrWhiteSpace(text) ? text : null;
        }

        /// <summary>
        /// Looks up the id with a "_SUBTITLE" suffix; unlike descriptions, blank text is kept and
        /// only a missing id gives null.
        /// </summary>
        private string GetSubtitleText(string id)
        {
            var textId = id + "_SUBTITLE";
            string text;
            return LocalizationHelper.TextFromId(textId, out text) ? text : null;
        }

        /// <summary>
        /// Builds all entries off the UI thread, then adds them in one dispatcher call. A category
        /// with subcategories becomes a parent entry holding one child per subcategory. A category
        /// without them becomes a plain entry with zero counts that stays unchecked and has no
        /// check handler.
        /// </summary>
        private void CreateResultList(List<ResultCategory> resultCategories)
        {
            if (resultCategories == null)
            {
                return;
            }

            var newItems = new List<AdvancedCleanerCategory>();

            foreach (var resultCategory in resultCategories)
            {
                if (resultCategory.Subcategories != null && resultCategory.Subcategories.Any())
                {
                    var subitems = new ObservableCollection<AdvancedCleanerCategory>();
                    foreach (var resultSubcategory in resultCategory.Subcategories)
                    {
                        // Children use the parent category's icon, and `HasSize` is true only when
                        // the subcategory reports more than zero bytes.
                        var newItem = new AdvancedCleanerCategory
                            {
                                CategoryId = resultSubcategory.Category,
                                SubcategoryId = resultSubcategory.Subcategory,
                                ItemsCount = resultSubcategory.ItemsCount,
                                ItemsSelected = resultSubcategory.ItemsChecked,
                                Size = resultSubcategory.ItemsSize,
                                SelectedSize = resultSubcategory.ItemsCheckedSize,
                                Title = LocalizationHelper.TextFromId(resultSubcategory.Caption),
                                IsChecked = resultSubcategory.Checked,
                                Description = GetDescriptionText(resultSubcategory.Subcategory),
                                ShowWarning = !string.IsNullOrWhiteSpace(resultSubcategory.Warning),
                                WarningText = LocalizationHelper.TextFromId(resultSubcategory.Warning),
                                HasSize = resultSubcategory.ItemsSize > 0,
                                Icon = LocalizationHelper.TextIconFromId(resultCategory.CategoryName)
                            };

                        // Forwards this child's checkbox changes to the service.
                        newItem.IsCheckedChanged += IsCheckedChanged;

                        subitems.Add(newItem);
                    }

                    // The parent shows a size if any child has one and a warning if any child
                    // warns.
                    var parentItem = new AdvancedCleanerParentCategory
                        {
                            CategoryId = resultCategory.CategoryName,
                            SubcategoryId = string.Empty,
                            Icon = LocalizationHelper.TextIconFromId(resultCategory.CategoryName),
                            Title = LocalizationHelper.TextFromId(resultCategory.CategoryName),
                            Subtitle = GetSubtitleText(resultCategory.CategoryName),
                            Description = GetDescriptionText(resultCategory.CategoryName),
                            HasSize = subitems.Any(item => item.Size > 0),
                            Items = subitems,
                            ShowWarning = subitems.Any(item => item.ShowWarning)
                        };

                    parentItem.IsCheckedChanged += IsCheckedChanged;

                    newItems.Add(parentItem);
                }
                else
                {
                    // No `IsCheckedChanged` handler is attached here, so this entry's check state
                    // is never sent to the service.
                    newItems.Add(new AdvancedCleanerCategory
                     {
                         CategoryId = resultCategory.CategoryName,
                         SubcategoryId = string.Empty,
                         Icon = LocalizationHelper.TextIconFromId(resultCategory.CategoryName),
                         ItemsCount = 0,
                         ItemsSelected = 0,
                         Size = 0,
                         SelectedSize = 0,
                         Title = LocalizationHelper.TextFromId(resultCategory.CategoryName),
                         IsChecked = false,
                         Subtitle = string.Empty,
                         Description = string.Empty
                     });

                }
            }

            // `Items` is bound to the UI, so it is changed on the dispatcher thread. `Invoke` is
            // synchronous, so the entries exist before the reply handler signals the waiting
            // `GetItems`.
            Container.Resolve<Dispatcher>().Invoke(() =>
            {
                Items.AddRange(newItems);

                // Once the results are displayed check they are not of mixed item type
                if (RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.OptimizerRegKey, "Scanner"), "CheckForMixedItemType", 0) == 1)
                {
                    TaskFactory.Start("CheckForMixedItemType", CheckForMixedItemType);
                }
            });
        }

        /// <summary>
        /// Queries each subcategory of every parent entry one at a time and logs those whose items
        /// are of mixed type. A fresh handler, bound to that subcategory, is attached before each
        /// query and removed after its reply. `_terminateCheck` is tested after each subcategory,
        /// so a clean message stops the walk at the next boundary. Any exception is logged and ends
        /// the check.
        /// </summary>
        private void CheckForMixedItemType()
        {
            _terminateCheck = false;

            var querySubcategoriesFinishedEvent = new AutoResetEvent(false);

            try
            {
                foreach (var items in Items.OfType<AdvancedCleanerParentCategory>())
                {
                    foreach (var subCategory in items.Items)
                    {
                        // Copying into a local gives each handler its own subcategory to log.
                        var subcategory = subCategory;

                        ItemsQuerySubcategoryItemsFinishedEventHandler querySubcategoryFinishedEventHandler = (obj, e) =>
                        {
                            if (e.ItemType == ResultItemType.Mixed)
                            {
                                Log.Error(LogModule.CoreAndUIExtension, string.Format("Category [{0} : {1}] has mixed item type", subcategory.CategoryId, subcategory.SubcategoryId));
                            }

                            querySubcategoriesFinishedEvent.Set();
                        };

                        ResultItemsService.OnQuerySubcategoryItemsFinished += querySubcategoryFinishedEventHandler;

                        ResultItemsService.QuerySubcategoryItems(new CategoryArgs
                        {
                            Category = subcategory.CategoryId,
                            Subcategory = subcategory.SubcategoryId
                        });

                        // Waits with no timeout until the handler reports this subcategory's
                        // reply.
                        querySubcategoriesFinishedEvent.WaitOne();

                        ResultItemsService.OnQuerySubcategoryItemsFinished -= querySubcategoryFinishedEventHandler;

                        // Terminate the check
                        if (_terminateCheck) 
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.CoreAndUIExtension, e.Message);
            }
        }

        /// <summary>
        /// Matches parent entries by category name and children by category and subcategory id. It
        /// copies only the checked counts and sizes onto them, then lets each parent recompute its
        /// selection. Categories without a parent entry are skipped.
        /// </summary>
        private void UpdateResultsList(List<ResultCategory> resultCategories)
        {
            if (resultCategories == null)
            {
                return;
            }

            foreach (var resultCategory in resultCategories)
            {
                var category = (AdvancedCleanerParentCategory)Items.FirstOrDefault(item => item is AdvancedCleanerParentCategory && resultCategory.CategoryName.Equals(item.CategoryId));

                if (category == null)
                {
                    continue;
                }

                if (resultCategory.Subcategories != null && resultCategory.Subcategories.Any())
                {
                    foreach (var resultSubcategory in resultCategory.Subcategories)
                    {
                        var subcategory = category.Items.FirstOrDefault(item => resultSubcategory.Category.Equals(item.CategoryId) && resultSubcategory.Subcategory.Equals(item.SubcategoryId));

                        subcategory.ItemsSelected = resultSubcategory.ItemsChecked;
                        subcategory.SelectedSize = resultSubcategory.ItemsCheckedSize;
                    }
                }

                category.UpdateSelected();
            }
        }

        /// <summary>
        /// Unsubscribing first means each query's reply is handled once. The wait event is set
        /// last, so `GetItems` resumes only after the list has been built or updated.
        /// </summary>
        private void OnQueryCategoriesFinished(object sender, List<ResultCategory> resultCategories)
        {
            ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;

            if (_firstShowAfterScan)
            {
                CreateResultList(resultCategories);
                // Cleared only after a build, so later replies for the same scan update entries
                // instead of adding duplicates.
                _firstShowAfterScan = false;
            }
            else
            {
                UpdateResultsList(resultCategories);
            }

            _queryCategoriesFinishedEvent.Set();
        }

        /// <summary>
        /// A partly checked (null) state is not sent, since only true or false can be stored.
        /// Parents set the whole category and children set one subcategory. The task name carries
        /// the ids and the new value, for example the method name plus the category id plus "True".
        /// </summary>
        private void IsCheckedChanged(AdvancedCleanerCategory sender)
        {
            if (sender.IsChecked == null)
            {
                return;
            }

            if (sender is AdvancedCleanerParentCategory)
            {
                TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name + sender.CategoryId + sender.IsChecked, () =>
                    ResultItemsService.SetCategoryChecked(new SetCategoryCheckedArgs { Category = sender.CategoryId, Value = sender.IsChecked.Value }));
            }
            else
            {
                TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name + sender.CategoryId + sender.SubcategoryId + sender.IsChecked, () =>
                    ResultItemsService.SetSubcategoryChecked(new SetCategoryCheckedArgs { Category = sender.CategoryId, Subcategory = sender.SubcategoryId, Value = sender.IsChecked.Value }));                
            }
        }

        /// <summary>
        /// The counter is bumped rather than reset, so every message gives a new value and a change
        /// notification.
        /// </summary>
        private void OnScannerResultsResetScrollPositionMessage(ScannerResultsResetScrollPositionMessage msg)
        {
            ItemsScrollPosition++;
            Update("ItemsScrollPosition");
        }

        private void OnRefreshSettings(RefreshSettingsMessage msg) 
        {
            // Only license changes matter here, because they decide whether cleaning and detail
            // results are allowed.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                Update("OptimizeFeatureEnabled");
            }
        }

        private void OnRebuildResult(ScannerResultsRebuild msg) 
        {
            _firstShowAfterScan = true;
            if (Items != null)
            {
                Items.Clear();
            }
        }

        /// <summary>
        /// Same license test as `OptimizeFeatureEnabled`, used for the detail list's disabled
        /// state.
        /// </summary>
        private bool ShowDetailResults()
        {
            return LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.CleanAdvanced }).Available == LicenseFeatureAvailable.Available;
        }

        /// <summary>
        /// Applies the delta to the parent and then to the child, and then recomputes the totals.
        /// For example, a `ChangedItems` of -2 on a parent with 10 selected leaves 8. If the parent
        /// is not found nothing changes. If the child is not found, the parent keeps its change and
        /// the totals are not recomputed.
        /// </summary>
        private void OnScannerResultsUpdateSelectedMessage(ScannerResultsUpdateSelectedMessage msg)
        {
            var main = Items.FirstOrDefault(item => item.CategoryId == msg.Category) as AdvancedCleanerParentCategory;
            if (main == null)
            {
                Log.Error(LogModule.CoreAndUIExtension, string.Format("Can't find {0}", msg.Category));
                return;
            }

            main.ItemsSelected += msg.ChangedItems;
            main.SelectedSize += msg.ChangedSize;

            var sub = main.Items.FirstOrDefault(item => item.CategoryId == msg.Category && item.SubcategoryId == msg.Subcategory);
            if (sub == null)
            {
                Log.Error(LogModule.CoreAndUIExtension, string.Format("Can't find {0} {1}", msg.Category, msg.Subcategory));
                return;
            }

            sub.ItemsSelected += msg.ChangedItems;
            sub.SelectedSize += msg.ChangedSize;

            UpdateSelectedItems();
        }

        private void OnScannerResultsCleanMessage(ScannerResultsCleanMessage msg)
        {
            // Set before cleanup so a running mixed-type check stops after its current
            // subcategory.
            _terminateCheck = true;
            CleanupView();
        }
        #endregion
        #region Attributes

        private CancellationTokenSource _initializeViewCancellationToken;
        /// <summary>
        /// True until the first category reply after a scan, rebuild or cleanup has built the list.
        /// </summary>
        private bool _firstShowAfterScan = true;
        private bool _terminateCheck;
        /// <summary>
        /// Signaled by `OnQueryCategoriesFinished` and waited on by `GetItems` on the background
        /// task.
        /// </summary>
        private readonly ManualResetEvent _queryCategoriesFinishedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Found and selected counts and byte sizes, rebuilt by `UpdateFoundItems` and
        /// `UpdateSelectedItems` and zeroed by `CleanupView`.
        /// </summary>
        private long _foundItems;
        private long _foundItemsSize;
        private long _selectedItems;
        private long _selectedItemsSize;

        #endregion
    }
}
