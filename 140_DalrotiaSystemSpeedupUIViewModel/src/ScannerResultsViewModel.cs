/*
 * Drives the per-scanner results page. It turns category data from a cleaner items service into a
 * flat list of headline rows and checkable category rows, builds the grid columns for the Junk,
 * Privacy or Registry scanner, and keeps checked and achievable counts and sizes in step as rows
 * change. Loading starts from a SelectedScannerMessage: it rebuilds the columns on the dispatcher,
 * subscribes to the service's one-shot category data event and queries. That handler fills Files,
 * rebuilds totals from the scanner service and only then enables Back and Details. Checking a
 * non-recommended row outside expert mode is reverted and sent through an expert mode
 * confirmation, whose answer returns as an ExpertModeChangedMessage that replays the pending row
 * or select-all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.ViewModels.Threads;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Reacts to messages registered in OnContainerSet and to the checked event of every ListItem.
    /// All service clients are resolved from Container by the current scanner name, so _scannerName
    /// must be set before any command or check handler runs.
    /// </summary>
    internal class ScannerResultsViewModel : ViewModel2, IViewModelEvents
    {
        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                {
                    // Clearing _reload drops any pending full refresh, so a reload requested while
                    // this page was open is not replayed by InitializeView on the next show.
                    _reload = false;
                    // The navigator is resolved by name and cast with 'as', so a missing
                    // registration or a different type simply skips the page switch instead of
                    // throwing.
                    DeviceOptimizerViewModel deviceOptimizerViewModel = Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;
                    if (deviceOptimizerViewModel != null)
                    {
                        deviceOptimizerViewModel.SetActivePage("Scanning");
                    }
                });
            }
        }

        public ICommand DetailsCommand
        {
            get
            {
                return GetCommand<CategoryItem>("DetailsCommand", f =>
                {
                    // Rows exist before their data is final only between OnMsgSelectedScannerName
                    // and ScannerOnQueryCategoryData, and _dataLoaded is false in that window, so
                    // clicks then are ignored.
                    if (_dataLoaded)
                    {
                        _reload = false;
                        // Sends a click event whose text embeds the lower-cased scanner name, e.g.
                        // "scan junk category details" for Junk.
                        MixpanelHelper.SendClickEvent(MixpanelService, string.Concat("scan ", _scannerName.ToLower(), " category details"));
                        DeviceOptimizerViewModel deviceOptimizerViewModel = Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;
                        if (deviceOptimizerViewModel != null)
                        {
                            deviceOptimizerViewModel.SetActivePage("CategoryResults");
                        }
                        // Category and Subcategory are the raw caption ids from the service, not
                        // the localized Caption text, so the receiving page can match them against
                        // service data.
                        Messenger.Default.Send<SelectedSubcategoryMessage>(new SelectedSubcategoryMessage
                        {
                            ScannerName = _scannerName,
                            Category = f.Category,
                            Subcategory = f.Subcategory
                        });
                    }
                });
            }
        }

        public ICommand RestoreDefaults
        {
            get
            {
                return GetCommand("RestoreDefaultsCommand", () =>
                {
                    // Resets every category's checked state with KeepUserChoice false, then reuses
                    // the scanner-selected path with the current settings. Because the name is
                    // unchanged and Columns is already filled, only the data is queried again.
                    ICleanerItemsServiceClient cleanerItems = Container.Resolve<ICleanerItemsServiceClient>(_scannerName);
                    cleanerItems.ResetAllCategoryChecked(new CleanerItemsResetAllCategoryCheckedArgs
                    {
                        KeepUserChoice = false
                    });
                    OnMsgSelectedScannerName(new SelectedScannerMessage
                    {
                        Name = _scannerName,
                        ExpertMode = _expertMode,
                        ExpertModeExtraSize = _expertModeExtraSize
                    });
                });
            }
        }

        public string HeaderText
        {
            get
            {
                return Localization.Category;
            }
        }

        /// <summary>
        /// Handler for the static ListItem.OnChecked event, so it sees check changes from every
        /// ListItem; only CategoryItem rows are handled. Each programmatic Checked change in this
        /// class raises _ignoreCheckedState first, so only user changes reach the logic below.
        /// </summary>
        private void ListItemOnChecked(ListItem item)
        {
            if (!_ignoreCheckedState && (item is CategoryItem))
            {
                CategoryItem categoryItem = (CategoryItem)item;
                // Outside expert mode a non-recommended row cannot be checked directly: the check
                // is undone silently and the row is remembered by EnableExpertMode, so
                // OnMsgExpertModeChanged can check it again if expert mode is turned on.
                if (!_expertMode && !categoryItem.DefaultChecked && categoryItem.Checked)
                {
                    // Saving and restoring the old flag value, instead of just setting it back to
                    // false, keeps an outer suppression in force when this runs inside another
                    // one.
                    bool savedState = _ignoreCheckedState;
                    _ignoreCheckedState = true;
                    categoryItem.Checked = false;
                    _ignoreCheckedState = savedState;
                    this.EnableExpertMode(categoryItem, false);
                    return;
                }
                else
                {
                    // In expert mode, checking a non-recommended row that carries a warning asks
                    // for confirmation first; if the dialog returns false the check is undone
                    // silently and nothing reaches the service or the totals.
                    if (!categoryItem.DefaultChecked && categoryItem.Checked && !string.IsNullOrWhiteSpace(categoryItem.CheckedWarning))
                    {
                        if (!HarmfulItemsConfirmation.ShowCategoryConfirmation(Container, categoryItem.CheckedWarning))
                        {
                            bool savedState = _ignoreCheckedState;
                            _ignoreCheckedState = true;
                            categoryItem.Checked = false;
                            _ignoreCheckedState = savedState;
                            return;
                        }                       
                    }
                    // Reached for unchecks too, and for checks of recommended rows or rows with no
                    // warning text.
                    this.UpdateCheckedItemProperties(categoryItem);
                }
            }
        }

        /// <summary>
        /// Writes one row's checked value to the cleaner items service and shifts the running
        /// totals by that row's selected amount. For example, a row with Selected 5 and
        /// SelectedSize 2000 adds 5 and 2000 when checked and subtracts them when unchecked. This
        /// assumes each call follows a real change of Checked, or the totals drift.
        /// </summary>
        private void UpdateCheckedItemProperties(CategoryItem cat)
        {
            ICleanerItemsServiceClient cleanerItems = Container.Resolve<ICleanerItemsServiceClient>(_scannerName);
            cleanerItems.SetSubcategoryChecked(new CleanerItemsQuerySetSubcategoryValueArgs
            {
                Category = cat.Category,
                Subcategory = cat.Subcategory,
                Value = cat.Checked
            });
            CheckedCount += (long)((cat.Selected * (cat.Checked ? 1 : -1)));
            CheckedSize += (long)((cat.SelectedSize * (cat.Checked ? (long)1 : (long)(-1))));
            this.UpdateStatistics();
        }

        /// <summary>
        /// Recomputes the percentage, raises change notifications for all bound totals and
        /// broadcasts them. Example: CheckedCount 3 and AchievableCount 8 give 100.0 * 3 / 8 =
        /// 37.5, rounded up to 38. An AchievableCount of 0 gives 0 instead of dividing by zero.
        /// </summary>
        private void UpdateStatistics()
        {
            PercentValue = AchievableCount > 0L ? Math.Ceiling(100.0 * CheckedCount / AchievableCount) : 0;
            Update("PercentValue");
            Update("CheckedCount");
            Update("AchievableCount");
            Update("CheckedSize");
            Update("AchievableSize");
            Update("AllOrSomeItemsChecked");
            Update("SomeItemsChecked");
            // The message carries no Category, so OnUpdatedSelectedIssues on this same view model
            // returns at once and does not loop back into UpdateStatistics.
            Messenger.Default.Send<UpdatedSelectedIssuesMessage>(new UpdatedSelectedIssuesMessage
            {
                Cleaner = _scannerName,
                CheckedCount = CheckedCount,
                CheckedSize = CheckedSize
            }); 

        }

        /// <summary>
        /// Records per scanner whether the select-all warning has already been accepted, so it is
        /// shown once per scanner. Only these three keys exist, so the lookup in SetAllItemsChecked
        /// needs _scannerName to be one of them.
        /// </summary>
        private Dictionary<string, bool> _selectAllWarningRequested = new Dictionary<string, bool>
        {
            {"Junk", false},
            {"Registry", false},
            {"Privacy", false}
        };

        private string GetCheckAllHarmfulConfirmationText()
        {
            string text;
            // An empty name falls back to the generic text, as do names other than the three known
            // scanners.
            if (string.IsNullOrEmpty(_scannerName))
            {
                Log.Warning(LogModule.FrontendCommon, "Invalid scanner to get confirmation text for");
                text = Localization.CleanerCheckAllHarmfulConfirmationText;
            }
            else
            {
                switch (_scannerName)
                {
                    case "Junk":
                        text = Localization.CleanerCheckAllHarmfulConfirmationText;
                        break;
                    case "Registry":
                        text = Localization.CleanerCheckAllHarmfulConfirmationTextRegistry;
                        break;
                    case "Privacy":
                        text = Localization.CleanerCheckAllHarmfulConfirmationTextPrivacy;
                        break;
                    default:
                        text = Localization.CleanerCheckAllHarmfulConfirmationText;
                        break;
                }
            }
            // Turns the two-character sequence backslash-n in the resource text into real line
            // breaks for the dialog.
            return text.Replace("\\n", Environment.NewLine);
        }

        /// <summary>
        /// Runs when the header checkbox sets AllOrSomeItemsChecked. Unchecking, or checking when
        /// every row is recommended, goes straight to SelectAllItems. Checking outside expert mode
        /// with non-recommended rows present instead pauses expert mode updates on the scanning
        /// page and asks for expert mode. OnMsgExpertModeChanged then performs the select-all, and
        /// OnSelectAllDone resumes the updates.
        /// </summary>
        private void SetAllItemsChecked(bool value)
        {
            int harmfulItemsCount = Files.Count(f => !f.DefaultChecked);
            if (!this._expertMode && harmfulItemsCount > 0)
            {
                if (value)
                {
                    ScanningViewModel scanningViewModel = (ScanningViewModel)Container.Resolve<object>(typeof(ScanningViewModel).Name);
                    scanningViewModel.PauseExpertModeUpdate(true);
                    _selectAllManager.SelectAllDone += OnSelectAllDone;
                    EnableExpertMode(null, true);
                    return;
                }
            }
            // True only when selecting, this scanner's warning has not been accepted yet,
            // non-recommended rows exist and the dialog returned false. Short-circuiting means the
            // dictionary is not read when unselecting and the dialog is not shown once the warning
            // was accepted. When true, the select-all skips non-recommended rows.
            bool showHarmfulItemsConfirmation = value && 
                !_selectAllWarningRequested[this._scannerName] &&
                harmfulItemsCount > 0 &&                
                !HarmfulItemsConfirmation.ShowConfirmation(Container, GetCheckAllHarmfulConfirmationText(), HarmfulItemsConfirmationKind.Plural);
            if (value && !showHarmfulItemsConfirmation)
            {
                _selectAllWarningRequested[this._scannerName] = true; // must be set after displaying the dlg! (modal dialog)
            }
            SelectAllItems(value, !showHarmfulItemsConfirmation);
        }

        /// <summary>
        /// Changes the rows locally through Check_NoDBUpdate, then hands the service-side change to
        /// _selectAllManager as one request. Headline rows and recommended rows are always
        /// included; non-recommended rows only when includeExpertCategories is true.
        /// </summary>
        private void SelectAllItems(bool value, bool includeExpertCategories)
        {
            foreach (ListItem item in Files)
            {
                if (includeExpertCategories || !(item is CategoryItem) || ((CategoryItem)item).DefaultChecked)
                {
                    item.Check_NoDBUpdate(value);
                }
            }
            UpdateCheckedCount(value);
            _selectAllManager.SubmitRequest(value, includeExpertCategories);
        }

        /// <summary>
        /// Routine given to _selectAllManager in the constructor; it carries a submitted select-all
        /// request to the cleaner items service.
        /// </summary>
        private void SelectAllProc(bool selectAll, bool expertCategories)
        {
            ICleanerItemsServiceClient cleanerItems = Container.Resolve<ICleanerItemsServiceClient>(_scannerName);
            cleanerItems.SetAllCategoryChecked(new CleanerItemsQuerySetValuesArgs
            {
                Value = selectAll,
                IncludeExpertCategories = expertCategories
            });
        }

        private void OnSelectAllDone(object sender, EventArgs eventArgs)
        {
            // Unsubscribes first, so this one-shot handler runs once for each subscription made in
            // SetAllItemsChecked.
            _selectAllManager.SelectAllDone -= OnSelectAllDone;
            ScanningViewModel scanningViewModel = (ScanningViewModel)Container.Resolve<object>(typeof(ScanningViewModel).Name);
            scanningViewModel.PauseExpertModeUpdate(false);
        }

        /// <summary>
        /// Recomputes totals from the rows themselves after a select-all. When unselecting, all
        /// four totals end at zero. When selecting, only checked rows are summed, for both the
        /// checked and the achievable values. Example: checked rows with Selected 3 and 5 and All 4
        /// and 6 give CheckedCount 8 and AchievableCount 10, which is 80 percent.
        /// </summary>
        private void UpdateCheckedCount(bool selected)
        {
            CheckedCount = 0;
            CheckedSize = 0;
            AchievableCount = 0;
            AchievableSize = 0;
            if (selected)
            {
                foreach (var item in Files)
                {
                    if (item is CategoryItem && (item as CategoryItem).Checked )
                    {
                        CheckedCount += (item as CategoryItem).Selected;
                        CheckedSize += (item as CategoryItem).SelectedSize;
                        AchievableCount += (item as CategoryItem).All;
                        AchievableSize += (item as CategoryItem).Size;
                    }
                }
            }

            UpdateStatistics();
        }

        /// <summary>
        /// Replaces the four totals with the scanner service's statistics. The filters depend on
        /// _expertMode, so this must run again whenever expert mode changes. It sends no
        /// notifications; callers follow it with UpdateStatistics.
        /// </summary>
        private void RebuildStatistics()
        {
            ScannerStatisticsResponse response = Container.Resolve<IScannerServiceClient>(this._scannerName).GetStatistics(
                new ScannerGetStatisticsArgs
                {
                    TotalFilter = _expertMode ? RepairItemsToRepair.None | RepairItemsToRepair.NormalFixOnly : RepairItemsToRepair.NormalFixOnly | RepairItemsToRepair.FixOnlyWithAlert,
                    CheckedFilter = _expertMode ? RepairItemsToRepair.NormalFixOnly : RepairItemsToRepair.None | RepairItemsToRepair.FixOnlyWithAlert
                });
            CheckedCount = response.CheckedFoundItems;
            CheckedSize = response.CheckedFoundSize;
            AchievableCount = response.TotalFoundItems;
            AchievableSize = response.TotalFoundSize;
        }

        private void InitializeView()
        {
            // Restoring defaults is offered only when the license reports the excluded-category
            // options feature as unavailable.
            _canRestoreDefaults = LicenseService.GetFeature(new LicenseFeatureArgs()
            {
                Feature = LicenseFeature.CleanerExcludedCategoryOptions
            }).Available == LicenseFeatureAvailable.No;
            Update("CanRestoreDefaults");
            // _reload is set only by a full-refresh UpdateScannerResultsMessage and is cleared
            // here or by navigating away, so each refresh request reloads at most once.
            if (_scannerName != "" && _reload)
            {
                OnMsgSelectedScannerName(new SelectedScannerMessage
                {
                    Name = _scannerName,
                    ExpertMode = _expertMode,
                    ExpertModeExtraSize = _expertModeExtraSize
                });                
            }
            _reload = false;
        }

        /// <summary>
        /// Remembers what to replay once expert mode is enabled: a single row, or a select-all when
        /// selectAllItem is true. The confirmation message is broadcast, and
        /// OnShowExpertModeConfirmation acts only on messages whose CallerViewModel is this
        /// instance.
        /// </summary>
        private void EnableExpertMode(CategoryItem item, bool selectAllItem)
        {
            _expertModeLastCheckedItem = item;
            _expertModeSelectAllItem = selectAllItem;
            Messenger.Default.Send<ShowExpertModeConfirmationMessage>(new ShowExpertModeConfirmationMessage
            {
                ExtraTotalSize = _expertModeExtraSize,
                CallerViewModel = this
            });
        }

        /// <summary>
        /// An empty Category means the whole result set changed, so only a reload is scheduled for
        /// the next show. Otherwise one row's selection is set fully on or off and the totals move
        /// by the difference. Example: All 10, Selected 4, Size 1000, SelectedSize 300 with
        /// CheckAll adds 6 and 700; without CheckAll it subtracts 4 and 300 and zeroes the row.
        /// </summary>
        private void OnMsgUpdatedScannerResults(UpdateScannerResultsMessage msg)
        {
            if (string.IsNullOrEmpty(msg.Category))
            {
                _reload = true;
                return;
            }
            // Matching is on the raw category and subcategory ids; a message for a row not in the
            // list is ignored.
            var line = (CategoryItem)Files.FirstOrDefault(item => item is CategoryItem && msg.Category.Equals(((CategoryItem)item).Category) && msg.Subcategory.Equals(((CategoryItem)item).Subcategory));
            if (line == null)
            {
                return;
            }
            if (msg.CheckAll)
            {
                CheckedCount += line.All - line.Selected;
                CheckedSize += line.Size - line.SelectedSize;
                line.Selected = line.All;
                line.SelectedSize = line.Size;
            }
            else
            {
                CheckedCount -= line.Selected;
                CheckedSize -= line.SelectedSize;
                line.Selected = 0;
                line.SelectedSize = 0;
            }
            line.Update();
            this.UpdateStatistics();
        }

        /// <summary>
        /// Entry point for showing a scanner's results, also reused by RestoreDefaults and
        /// InitializeView. UI collections are changed on the dispatcher, then the data query
        /// starts; the rows are filled later in ScannerOnQueryCategoryData.
        /// </summary>
        private void OnMsgSelectedScannerName(SelectedScannerMessage msg)
        {
            if (msg == null)
            {
                return;
            }
            Action action = (() =>
                {
                    // Columns are rebuilt only when the scanner changes or none exist yet. An
                    // unknown name matches no case, so Columns stays empty and the next message
                    // rebuilds again.
                    if (!_scannerName.Equals(msg.Name) || !Columns.Any())
                    {
                        _scannerName = msg.Name; 
                        Files.Clear();
                        Columns.Clear(); 
                        ILicenseServiceClient licenseServiceClient = Container.Resolve<ILicenseServiceClient>();
                        // Example: a 1000-wide window gives a ContainerWidth of 880, or 716 with a
                        // Pro license because of the extra 164 for the side bar.
                        double sideBarWidth = licenseServiceClient.GetLicense().Product == LicenseProduct.Pro ? 164 : 0;
                        ContainerWidth = Application.Current.MainWindow.ActualWidth - 120 - sideBarWidth;
                        switch (_scannerName)
                        {
                            case "Junk":
                                Pattern = GridPattern.TwoTexts_ThreeNumbers;
                                PageTitle = Localization.JunkCleanerResultsTitle;
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderTemplate = (DataTemplate)Application.Current.FindResource("CheckboxHeaderTemplate"),
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("CheckboxIconCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderTemplate = (DataTemplate)Application.Current.FindResource("ResetLinkHeaderTemplate"),
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("CaptionEditCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderText = Localization.Size,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("SizeCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderText = Localization.Selected,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("SelectedCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderText = Localization.All,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("AllCellTemplate")
                                });
                                break;
                            case "Privacy":
                                Pattern = GridPattern.TwoTexts_ThreeNumbers_PlusDots;
                                PageTitle = Localization.PrivacyCleanerResultsTitle;
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderTemplate = (DataTemplate)Application.Current.FindResource("CheckboxHeaderTemplate"),
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("CheckboxIconCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderTemplate = (DataTemplate)Application.Current.FindResource("ResetLinkHeaderTemplate"),
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("CaptionEditCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {                                    
                                    HeaderText = Localization.Size,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("SizeCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {                                    
                                    HeaderText = Localization.Selected,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("SelectedCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {                                    
                                    HeaderText = Localization.All,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("AllCellTemplate")
                                });
                                break;
                            case "Registry":
                                // Registry results have no size column, so this grid has four
                                // columns against five for Junk and Privacy.
                                Pattern = GridPattern.TwoTexts_TwoNumbers;
                                PageTitle = Localization.RegistryCleanerResultsTitle;
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderTemplate = (DataTemplate)Application.Current.FindResource("CheckboxHeaderTemplate"),
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("CheckboxIconCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderTemplate = (DataTemplate)Application.Current.FindResource("ResetLinkHeaderTemplate"),
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("CaptionEditCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {                                    
                                    HeaderText = Localization.Selected,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("SelectedCellTemplate")
                                });
                                Columns.Add(new ColumnDescriptor
                                {
                                    HeaderText = Localization.All,
                                    CellTemplate = (DataTemplate)Application.Current.FindResource("AllCellTemplate")
                                });
                                break;
                        }
                    }
                    Update("PageTitle");
                    Update("Pattern");
                    // Disables Back and Details until ScannerOnQueryCategoryData has filled the
                    // new rows.
                    _dataLoaded = false;
                    Update("BackPossible");
                });
                Dispatcher.Invoke(action);

            // These are set after the synchronous dispatcher call and before the query, so the
            // data handler and RebuildStatistics see the new expert mode.
            _expertMode = msg.ExpertMode;
            _expertModeExtraSize = msg.ExpertModeExtraSize;
            _expertModeLastCheckedItem = null;

            ICleanerItemsServiceClient cleanerItems = Container.Resolve<ICleanerItemsServiceClient>(msg.Name);
            // The handler removes itself on the first callback, so each query here is paired with
            // exactly one handling.
            cleanerItems.OnQueryCategoryData += ScannerOnQueryCategoryData;
            cleanerItems.QueryCategoryResults();
        }

        /// <summary>
        /// Rebuilds Files as a flat list: a headline ListItem for each category followed by a
        /// CategoryItem for each of its subcategories. Totals are zeroed first and then replaced
        /// from the scanner service, and only after that is the page marked loaded.
        /// </summary>
        private void ScannerOnQueryCategoryData(object sender, List<CleanerItemsCategoryData> e)
        {
            ((ICleanerItemsServiceClient)sender).OnQueryCategoryData -= ScannerOnQueryCategoryData;
            CheckedCount = 0;
            AchievableCount = 0;
            CheckedSize = 0;
            AchievableSize = 0;
            Dispatcher.Invoke(() =>
            {
                // Suppresses ListItemOnChecked while rows are built, so loading stored checked
                // states does not send them back to the service or change the totals.
                _ignoreCheckedState = true;
                Files.Clear();
                if (e != null && e.Any())
                {
                    foreach (var category in e)
                    {
                        Files.Add(new ListItem
                        {
                            Caption = LocalizationHelper.TextFromId(category.Caption),
                            Checked = false,
                            IsSelected = false,
                            IsHeadline = true,
                            IsItem = false,
                            Size = long.MinValue,
                            HasIcon = true
                        });
                        foreach (var subCategory in category.Subcategories)
                        {
                            Files.Add(new CategoryItem
                            {
                                Caption = LocalizationHelper.TextFromId(subCategory.Caption),
                                IsHeadline = false,
                                IsItem = true,
                                Checked = subCategory.Checked,
                                IsSelected = false,
                                Selected = subCategory.ItemsChecked,
                                SelectedSize = subCategory.ItemsCheckedSize,
                                All = subCategory.ItemsCount,
                                Size = subCategory.ItemsSize,
                                EditCommand = DetailsCommand,
                                Details = Localization.Details,
                                Category = category.Caption,
                                Subcategory = subCategory.Caption,
                                DefaultChecked = subCategory.DefaultChecked,
                                CheckedWarning = subCategory.Warning,
                                HasIcon = true,
                                IconGlyph = subCategory.DefaultChecked ? string.Empty : "\uE025",
                                IconHint = subCategory.DefaultChecked ? Localization.CleanerCheckRecommendedText : HarmfulItemsConfirmation.FormatWarningText(subCategory.Warning),
                                IconColor = subCategory.DefaultChecked ? "#FF6BB544" : "#FFFE8809"
                            });
                        }
                    }
                }
                _ignoreCheckedState = false;
                // RebuildStatistics only sets the values; UpdateStatistics then notifies the
                // bindings and broadcasts them.
                this.RebuildStatistics();
                this.UpdateStatistics();
                _dataLoaded = true;
                Update("BackPossible");
            });
        }

        /// <summary>
        /// Handles the expert mode answer. A positive answer checks the pending row or replays the
        /// pending select-all, including non-recommended rows. A negative answer still replays a
        /// pending select-all, but only over recommended rows. Otherwise the totals are rebuilt,
        /// because the statistics filters depend on the mode.
        /// </summary>
        private void OnMsgExpertModeChanged(ExpertModeChangedMessage msg)
        {
            _expertMode = msg.Enabled;
            // Only a change made in this page's own dialog closes it and releases the menu blocked
            // in OnShowExpertModeConfirmation.
            if (msg.FromExpertModeDlg)
            {
                ExpertModeDlgVisible = false;
                HarmfulItemsConfirmation.UnblockMainMenu(Container);
            }
            if (_expertMode && (_expertModeLastCheckedItem != null))
            {
                bool savedState = _ignoreCheckedState;
                _ignoreCheckedState = true;
                // The row was unchecked in ListItemOnChecked, so checking it silently and then
                // calling UpdateCheckedItemProperties adds its amounts exactly once.
                _expertModeLastCheckedItem.Checked = true;
                _ignoreCheckedState = savedState;
                this.UpdateCheckedItemProperties(_expertModeLastCheckedItem);
            }
            if (_expertModeSelectAllItem)
            {
                _expertModeSelectAllItem = false;
                SelectAllItems(true, _expertMode);
                Update("AllOrSomeItemsChecked");
                Update("SomeItemsChecked");
            }
            else
            {
                RebuildStatistics();
                UpdateStatistics();
            }
            // Cleared in every case so a later mode change cannot replay a stale row.
            _expertModeLastCheckedItem = null;
        }

        private void OnShowExpertModeConfirmation(ShowExpertModeConfirmationMessage msg)
        {
            if (msg.CallerViewModel != this)
            {
                return;
            }
            // When this returns false the in-page dialog is not shown and the main menu stays
            // unblocked.
            if (!HarmfulItemsConfirmation.ExpertModeConfirmation(Container, msg.ExtraTotalSize))
            {
                return;
            }
            ExpertModeDlgVisible = true;
            HarmfulItemsConfirmation.BlockMainMenu(Container);
        }
        
        /// <summary>
        /// Applies a per-row selection change reported by another page. Messages with no Category,
        /// including those this class broadcasts from UpdateStatistics, are ignored. After the row
        /// is updated, totals are taken from the service rather than adjusted locally.
        /// </summary>
        private void OnUpdatedSelectedIssues(UpdatedSelectedIssuesMessage msg)
        {
            if (string.IsNullOrEmpty(msg.Category))
                return;

            CategoryItem line = (CategoryItem)Files.FirstOrDefault(item => item is CategoryItem && ((CategoryItem)item).Category.Equals(msg.Category) && ((CategoryItem)item).Subcategory.Equals(msg.SubCategory));
            if(line == null)
            {
                Log.Error(LogModule.FrontendCommon, "Can't find subcategory with name = "+msg.SubCategory);
                return;
            }
            line.Selected = msg.CheckedCount;
            line.SelectedSize = msg.CheckedSize;
            line.Update("Selected");
            line.Update("SelectedEqualsAll");

            this.RebuildStatistics();
            this.UpdateStatistics();
        }
        
        public ScannerResultsViewModel()
        {
            _scannerName = string.Empty;
            PercentLabel = string.Empty;
            PercentValue = 0;
            Columns = new ObservableCollection<ColumnDescriptor>();
            Files = new ObservableCollection<ListItem>();
            CheckedCount = 0;
            AchievableCount = 0;
            CheckedSize = 0;
            AchievableSize = 0;
            // Subscribes to a static event on ListItem, so this instance is notified of check
            // changes from every ListItem, not only those in Files.
            ListItem.OnChecked += ListItemOnChecked;
            Pattern = GridPattern.TwoTexts_ThreeNumbers;
            PageTitle = "";
            // SelectAllProc is what the manager calls to carry out each request submitted by
            // SelectAllItems.
            _selectAllManager = new SelectAllManager
            {
                SelectAllProc = SelectAllProc
            };
        }

        /// <summary>
        /// Registration waits until the container is set because every handler resolves service
        /// clients from it.
        /// </summary>
        protected override void OnContainerSet()
        {
            Messenger.Default.Register<SelectedScannerMessage>(this, OnMsgSelectedScannerName);
            Messenger.Default.Register<UpdateScannerResultsMessage>(this, OnMsgUpdatedScannerResults);
            Messenger.Default.Register<ExpertModeChangedMessage>(this, OnMsgExpertModeChanged);
            Messenger.Default.Register<ShowExpertModeConfirmationMessage>(this, OnShowExpertModeConfirmation);
            Messenger.Default.Register<UpdatedSelectedIssuesMessage>(this, OnUpdatedSelectedIssues);
        }

        public void OnHideView()
        {
            // Dropping the pending row keeps a later expert mode change from checking a row the
            // user left behind.
            _expertModeLastCheckedItem = null;
        }

        public bool OnShowView()
        {
            this.InitializeView();
            return true;
        }

        /// <summary>
        /// Raised around programmatic Checked changes so ListItemOnChecked treats only user changes
        /// as input.
        /// </summary>
        private bool _ignoreCheckedState;

        public ObservableCollection<ListItem> Files { get; private set; }

        public ObservableCollection<ColumnDescriptor> Columns { get; private set; }
        
        public GridPattern Pattern { get; private set; }

        public long CheckedCount { get; private set; }

        public long AchievableCount { get; private set; }

        public long CheckedSize { get; private set; }

        public long AchievableSize { get; private set; }
        
        public string PageTitle { get; private set; }

        public string PercentLabel { get; private set; }

        public double PercentValue { get; private set; }

        public double ContainerWidth { get; private set; }
        
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        [Dependency]
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Write-only binding target: the value is ignored and setting it only tells the view to
        /// re-read Description.
        /// </summary>
        public object HasSelection
        {
            set
            {
                Update("Description"); 
            }
        }

        public string Description
        {
            get
            {
                // The first selected non-headline row is cast to CategoryItem, so only
                // CategoryItem rows may be selectable. Its description comes from the text id of
                // its subcategory plus "_DESCRIPTION", with a prompt as the fallback when none is
                // found.
                List<ListItem> selectedItems = Files.Where(f => f.IsSelected && !f.IsHeadline).ToList();
                if (selectedItems.Any())
                {
                    CategoryItem clickedItem = (CategoryItem)selectedItems.First();
                    string description;
                    if (LocalizationHelper.TextFromId(clickedItem.Subcategory + "_DESCRIPTION", out description))
                        return description;
                }
                return Localization.SelectAnItemToShowADescription;
            }
        }
        
        public bool BackPossible
        {
            get
            {
                return _dataLoaded;
            }
        }

        private bool _dataLoaded;
        
        public bool CanRestoreDefaults
        {
            get
            {
                return _canRestoreDefaults;
            }
        }
        private bool _canRestoreDefaults;

        private bool _expertMode;
        private long _expertModeExtraSize;
        private CategoryItem _expertModeLastCheckedItem;
        private bool _expertModeSelectAllItem;
        private readonly SelectAllManager _selectAllManager;
        private bool _reload;

        public bool ExpertModeDlgVisible
        {
            get
            {
                return _expertModeDlgVisible;
            }
            set
            {
                _expertModeDlgVisible = value;
                Update("ExpertModeDlgVisible");
            }
        }
        private bool _expertModeDlgVisible;
        
        private string _scannerName;

        /// <summary>
        /// True only when Files is not empty and no CategoryItem row is unchecked; headline rows
        /// are not counted.
        /// </summary>
        public bool AllItemsChecked
        {
            get
            {
                return Files.Where(f => f is CategoryItem && !f.Checked).Count() == 0 && Files.Count > 0;
            }
        }

        /// <summary>
        /// True only when the checked category rows number strictly between zero and all category
        /// rows, e.g. 2 of 5. Both 0 of 5 and 5 of 5 give false.
        /// </summary>
        public bool SomeItemsChecked
        {
            get
            {
                int checkedCount = Files.Where(f => f is CategoryItem && f.Checked).Count();
                bool someItemsChecked = checkedCount > 0 && checkedCount < Files.Where(f => f is CategoryItem).Count();
                return someItemsChecked;
            }
        }

        public bool AllOrSomeItemsChecked
        {
            get
            {
                return AllItemsChecked || SomeItemsChecked;
            }
            // Setting true selects all rows and false clears them, following the confirmation and
            // expert mode rules of SetAllItemsChecked.
            set
            {
                SetAllItemsChecked(value);
            }
        }
    }
}
