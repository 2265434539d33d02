/*
 * Backs the one-click-fix results screen. When the screen is shown with no items, a background
 * task asks the result items service for categories and blocks until the service's callback
 * delivers them. The callback builds the top-level category items on the dispatcher, and then the
 * found and selected totals are computed. Checkbox changes are pushed back to the service, and
 * messenger messages adjust the selected totals, move the scroll position or clear the screen.
 * Starting optimization moves to the optimizing view and sends a clean message that this same
 * instance receives. That clears Items, so the next show reloads them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Messaging;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Styles.Standard;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.OneClickFix
{
    public class OneClickFixResultsViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Created for each load so CleanupView can cancel a load that is still running.
        /// </summary>
        private CancellationTokenSource _initializeViewCancellationToken;
        /// <summary>
        /// Lets GetItems wait for OnQueryCategoriesFinished, which the service raises on its own
        /// thread after QueryCategories returns.
        /// </summary>
        private ManualResetEvent _queryCategoriesFinishedEvent;
        /// <summary>
        /// Found and selected item counts and byte sizes, summed over the top-level Items only. The
        /// property getters below choose between counts and sizes.
        /// </summary>
        private long _foundItems;
        private long _foundItemsSize;
        private long _selectedItems;
        private long _selectedItemsSize;

        #region Commands
        public ICommand DetailsCommand
        {
            get
            {
                // Opens the detailed list for one category. PreviousViewKey lets that view come
                // back here, and DisableList follows the category's pro badge, so locked
                // categories can be viewed but not edited.
                return GetCommand<AdvancedCleanerCategory>("DetailsCommand", category =>
                    {
                        MainWindowViewModel mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                        mainWindowViewModel.SetContentView("DetailedResultsList", PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Backward, 0.5, 0.0, 0.5, true, true, true);

                        Messenger.Default.Send(new ShowScannerCategoryResultsMessage()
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

        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                {
                    MainWindowViewModel mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    mainWindowViewModel.SetContentView("OneClickFixResultsOverview", PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Forward, 0.5, 0.0, 0.5, true, true, true);
                });
            }
        }

        public ICommand CheckCommand
        {
            get
            {
                // Bound to the checkboxes. It recomputes the selected totals, which also refreshes
                // whether StartOptimize may run.
                return GetCommand("CheckCommand", UpdateSelectedItems);
            }
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", () =>
                {
                    Messenger.Default.Send(new ShowUpgradeNowMessage()
                        {
                            Origin = ShowUpgradeNowMessageOrigin.OcfResultsCategory
                        });
                });
            }
        }

        public ICommand StartOptimize
        {
            get
            {
                // Hands this view's key to the optimizing view model for its way back, switches
                // views, then sends a clean message. This instance is registered for that message,
                // so its own Items are cleared as well.
                return GetCommand("StartOptimize", () =>
                    {
                        OneClickFixOptimizingViewModel optimizingViewModel = (OneClickFixOptimizingViewModel)Container.Resolve<object>("OneClickFixOptimizingViewModel");
                        optimizingViewModel.PreviousView = "OneClickFixResults";

                        MainWindowViewModel mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                        mainWindowViewModel.SetContentView("OneClickFixOptimizing", PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Backward, 0.5, 0.0, 0.5, true, true, true);

                        Messenger.Default.Send(new ScannerResultsCleanMessage());
                    }, () => _selectedItems > 0);
            }
        }
        #endregion

        [Dependency]
        public IResultItemsServiceClient ResultItemsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        public string TextFoundItems
        {
            get
            {
                // A zero total size, for example items that have no file size, switches to the
                // count-only text. Otherwise the byte total is formatted through
                // FileSizeConverter.
                if (_foundItemsSize == 0)
                {
                    return string.Format(Localization.OptimizerFoundItemsNoSize, _foundItems);
                }

                var foundItemsSizeConverter = new FileSizeConverter();
                var foundItemsSize = foundItemsSizeConverter.Convert(_foundItemsSize, null, null, null);

                return string.Format(Localization.OptimizerFoundItems, _foundItems, foundItemsSize);
            }
        }

        public long SelectedItems
        {
            get
            {
                // Uses the same test as FoundItems, so both values share one unit. Sizes are used
                // unless there are items but zero total bytes, in which case counts are used. For
                // example, 12 items of 0 bytes give SelectedItems = _selectedItems and FoundItems
                // = 12.
                return _foundItemsSize != 0 || _foundItems == 0 ? _selectedItemsSize : _selectedItems;
            }
        }
        
        public long FoundItems
        {
            get
            {
                return _foundItemsSize != 0 || _foundItems == 0 ? _foundItemsSize : _foundItems;
            }
        }
        
        public bool UseItemFormat
        {
            get
            {
                // True exactly when the two getters above return counts instead of sizes.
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

        /// <summary>
        /// Treated as a change counter. Each reset message increments it, so every message produces
        /// a new value even when several arrive in a row.
        /// </summary>
        public int ItemsScrollPosition { get; set; }

        public OneClickFixResultsViewModel()
        {
            // The handlers are registered for the lifetime of the instance. The clean message is
            // also sent by this class's own StartOptimize.
            Messenger.Default.Register<ScannerResultsResetScrollPositionMessage>(this, OnScannerResultsResetScrollPositionMessage);
            Messenger.Default.Register<ScannerResultsUpdateSelectedMessage>(this, OnScannerResultsUpdateSelectedMessage);
            Messenger.Default.Register<ScannerResultsCleanMessage>(this, OnScannerResultsCleanMessage);
        }
        
        /// <summary>
        /// Cancelling the token stops a load that has not started yet. Totals are zeroed before
        /// Items is cleared, so the bound totals already read zero when the list empties.
        /// </summary>
        private void CleanupView()
        {
            if (_initializeViewCancellationToken != null)
            {
                _initializeViewCancellationToken.Cancel();
            }

            _foundItems = 0;
            _selectedItems = 0;
            _foundItemsSize = 0;
            _selectedItemsSize = 0;

            Update("FoundItems");
            Update("SelectedItems");

            if (Items != null)
            {
                Items.Clear();
            }
        }

        public bool OnShowView()
        {
            // Items load only the first time, or after a cleanup has emptied them. A screen that
            // was shown before keeps its data and its check states.
            if (Items == null || !Items.Any())
            {
                InitializeView();
            }

            return true;
        }

        public void OnHideView()
        {
        }
        
        private void InitializeView()
        {
            _initializeViewCancellationToken = new CancellationTokenSource();

            // The task is named after this method. GetItems blocks for up to 20 seconds, and the
            // totals must be computed after it, because they sum the Items it fills.
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                GetItems();
                UpdateFoundItems();
                UpdateSelectedItems();
            }, _initializeViewCancellationToken.Token);
        }

        private void UpdateFoundItems()
        {
            _foundItems = 0;
            _foundItemsSize = 0;

            // Only top-level categories are summed. Their counts and sizes already aggregate their
            // subcategories.
            foreach (var item in Items)
            {
                _foundItems += item.ItemsCount;
                _foundItemsSize += item.Size;
            }

            Update("UseItemFormat");
            Update("FoundItems");
            Update("TextFoundItems");
        }

        private void UpdateSelectedItems()
        {
            _selectedItems = 0;
            _selectedItemsSize = 0;

            foreach (var item in Items)
            {
                // A null IsChecked means partly checked, and it counts as selected together with
                // true. Only categories that are fully unchecked are skipped.
                if (item.IsChecked != false)
                {
                    _selectedItems += item.ItemsSelected;
                    _selectedItemsSize += item.SelectedSize;
                }
            }

            Update("UseItemFormat");
            Update("SelectedItems");
            // Refreshes the commands whose CanExecute depends on the new _selectedItems.
            UpdateCommand("CleanCommand");
            UpdateCommand("StartOptimize");
        }

        private void GetItems()
        {
            // The collection is created once and reused. Later loads add into the same instance.
            if (Items == null)
            {
                Items = new ObservableCollection<AdvancedCleanerCategory>();
                Update("Items");
            }

            // The handler is attached before the query is sent, so a callback that arrives
            // immediately is not missed.
            ResultItemsService.OnQueryCategoriesFinished += OnQueryCategoriesFinished;

            _queryCategoriesFinishedEvent = new ManualResetEvent(false);

            var result = ResultItemsService.QueryCategories(new QueryCategoriesArgs { Mode = MasterScannerMode.OneClickFix });
            // On a failed query the handler is removed and the method returns without waiting, and
            // Items stays as it was.
            if (result.Response != EResponse.Success)
            {
                Log.Error(LogModule.None, "Cannot query categories from host");
                ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;
                return;
            }

            // Waits at most 20000 ms. On a timeout the handler is removed here; on success it has
            // already removed itself.
            if (!_queryCategoriesFinishedEvent.WaitOne(20000))
            {
                ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;
            }

            Log.Verbose(LogModule.GUI, string.Format("Received {0} category items from host", Items.Count));
        }

        private string GetDescriptionText(string id)
        {
            string description;
            if (LocalizationHelper.TextFromId(id + "_DESCRIPTION", out description) && !string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            return null;
        }

        private string GetSubtitleText(string id)
        {
            string subtitle;
            if (LocalizationHelper.TextFromId(id + "_SUBTITLE", out subtitle))
            {
                return subtitle;
            }

            return null;
        }

        /// <summary>
        /// The handler removes itself first, so one query adds its categories only once. The event
        /// is set even when the list is null, so GetItems does not wait for the full timeout.
        /// </summary>
        private void OnQueryCategoriesFinished(object sender, List<ResultCategory> resultCategories)
        {
            ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;

            if (resultCategories != null)
            {
                var newItems = new List<AdvancedCleanerCategory>();

                // Queries the license once per callback. Without full scanner mode, the
                // "STR_CAT_APPLICATION_JUNK" category is shown with a pro badge and starts
                // unchecked.
                var showPro = !ScannerFullMode();
                foreach (var parent in resultCategories)
                {
                    if (parent.Subcategories != null && parent.Subcategories.Any())
                    {
                        var subcategories = new ObservableCollection<AdvancedCleanerCategory>();

                        foreach (var child in parent.Subcategories)
                        {
                            var child_aux = new AdvancedCleanerCategory
                            {
                                CategoryId = child.Category,
                                SubcategoryId = child.Subcategory,
                                ItemsCount = child.ItemsCount,
                                ItemsSelected = child.ItemsChecked,
                                Size = child.ItemsSize,
                                SelectedSize = child.ItemsCheckedSize,
                                IsChecked = child.Checked,
                                HasSize = child.ItemsSize > 0
                            };

                            // Each subcategory item reports its checkbox changes. Because it is
                            // not in Items, IsCheckedChanged sends them to the service as
                            // subcategory changes.
                            child_aux.IsCheckedChanged += IsCheckedChanged;
                            subcategories.Add(child_aux);
                        }

                        // The parent's totals are the sums over its subcategories, for example
                        // sizes 100 and 50 give Size 150.
                        var size = subcategories.Sum(item => item.Size);
                        var itemsCount = subcategories.Sum(item => item.ItemsCount);
                        var itemsSelected = subcategories.Sum(item => item.ItemsSelected);
                        var selectedSize = subcategories.Sum(item => item.SelectedSize);

                        bool? parentChecked = null;
                        // A parent is true when every child is checked, false when none is, and
                        // null when only some are. For example, 2 of 3 checked gives null.
                        if (subcategories.Count == subcategories.Count(item => item.IsChecked == true)) parentChecked = true;
                        if (subcategories.Count(item => item.IsChecked == true) == 0) parentChecked = false;
                        if (showPro && parent.CategoryName.Equals("STR_CAT_APPLICATION_JUNK")) parentChecked = false;

                        var parentList = new AdvancedCleanerCategory
                        {
                            CategoryId = parent.CategoryName,
                            SubcategoryId = parent.CategoryName,
                            Icon = LocalizationHelper.TextIconFromId(parent.CategoryName),
                            Title = LocalizationHelper.TextFromId(parent.CategoryName),
                            Subtitle = GetSubtitleText(parent.CategoryName),
                            Description = GetDescriptionText(parent.CategoryName),
                            IsChecked = parentChecked,
                            HasSize = size > 0,
                            Size = size,
                            ItemsCount = itemsCount,
                            ItemsSelected = itemsSelected,
                            SelectedSize = selectedSize,
                            ShowProBadge = showPro && parent.CategoryName.Equals("STR_CAT_APPLICATION_JUNK")
                        };
                        parentList.IsCheckedChanged += IsCheckedChanged;
                        newItems.Add(parentList);
                    }
                    else
                    {
                        // A category without subcategories is added empty and unchecked, with zero
                        // counts and sizes.
                        newItems.Add(new AdvancedCleanerCategory
                        {
                            CategoryId = parent.CategoryName,
                            SubcategoryId = parent.CategoryName,
                            Icon = LocalizationHelper.TextIconFromId(parent.CategoryName),
                            ItemsCount = 0,
                            ItemsSelected = 0,
                            Size = 0,
                            SelectedSize = 0,
                            Title = LocalizationHelper.TextFromId(parent.CategoryName),
                            IsChecked = false,
                            Subtitle = string.Empty,
                            ShowProBadge = showPro && parent.CategoryName.Equals("STR_CAT_APPLICATION_JUNK")
                        });
                    }
                }

                // Items is changed on the dispatcher's thread, because this handler runs on the
                // service's thread.
                Container.Resolve<Dispatcher>().Invoke(() => Items.AddRange(newItems));
            }

            _queryCategoriesFinishedEvent.Set();
        }
        
        private void IsCheckedChanged(AdvancedCleanerCategory sender)
        {
            // A null state is the partly checked display state. There is no single value to send,
            // so it is not reported to the service.
            if (sender.IsChecked == null)
            {
                return;
            }

            // Top-level items are in Items and are sent as category changes. Any other item is
            // sent as a subcategory change.
            if (Items.Contains(sender))
            {
                // The task name joins the method name with the ids and the new value, for example
                // "IsCheckedChanged" + "X" + "True" gives "IsCheckedChangedXTrue".
                TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name + sender.CategoryId + sender.IsChecked, () =>
                    {
                        ResultItemsService.SetCategoryChecked(new SetCategoryCheckedArgs
                        {
                            Category = sender.CategoryId,
                            Value = sender.IsChecked.Value
                        });
                    });
            }
            else
            {
                TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name + sender.CategoryId + sender.SubcategoryId + sender.IsChecked, () =>
                    {
                        ResultItemsService.SetSubcategoryChecked(new SetCategoryCheckedArgs
                        {
                            Category = sender.CategoryId,
                            Subcategory = sender.SubcategoryId,
                            Value = sender.IsChecked.Value
                        });
                    });
            }
        }

        private void OnScannerResultsResetScrollPositionMessage(ScannerResultsResetScrollPositionMessage msg)
        {
            ItemsScrollPosition++;
            Update("ItemsScrollPosition");
        }

        private void OnScannerResultsUpdateSelectedMessage(ScannerResultsUpdateSelectedMessage msg)
        {
            // Only top-level Items are searched, and these carry the category name as both
            // CategoryId and SubcategoryId. A message for any other pair is logged and ignored.
            var item = Items.FirstOrDefault(x => x.CategoryId == msg.Category && x.SubcategoryId == msg.Subcategory);
            if (item == null)
            {
                Log.Error(LogModule.GUI, string.Format("Can't find {0} {1}", msg.Category, msg.Subcategory));
                return;
            }

            // The message carries changes, which may be negative, rather than new totals. They are
            // added to the item and then the screen totals are recomputed.
            item.ItemsSelected += msg.ChangedItems;
            item.SelectedSize += msg.ChangedSize;

            UpdateSelectedItems();
        }

        private void OnScannerResultsCleanMessage(ScannerResultsCleanMessage msg)
        {
            CleanupView();
        }

        private bool ScannerFullMode()
        {
            // Any license answer other than Available counts as not full mode.
            var scannerFullModeFeatureResult = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.ScannerFullMode });

            return scannerFullModeFeatureResult.Available == LicenseFeatureAvailable.Available;
        }
    }
}
