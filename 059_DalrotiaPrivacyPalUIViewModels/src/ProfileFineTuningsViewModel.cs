/*
 * Shows the privacy-profile rules as one tab per category, each tab holding subcategory lists of
 * checkable rule items. Changes are written back to the profile service. The first OnShowView
 * builds the tree from per-category GetRules calls; later calls only refresh the checked state. A
 * user toggle syncs that single rule through RuleItemOnItemChanged. Reset, check-all and refresh
 * change many items at once, so they set _groupSynch to silence those per-item syncs. Reset and
 * check-all act on the tab at SelectedIndex.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;
using System.Windows;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ProfileFineTuningsViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// While true, item change events are ignored. It is raised around programmatic bulk
        /// changes to Selected so they are not echoed back as one sync per rule.
        /// </summary>
        private bool _groupSynch;

        [Dependency]
        public IPrivacyProfileServiceClient PrivacyProfileService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public ICommand NotNowCommand
        {
            get
            {
                return GetCommand("NotNowCommand", () =>
                    {
                        MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                            {
                                Section = "privacy profile fine tuning not now"
                            });

                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).
                            SetContentView("ProfileChooser");
                    });
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return GetCommand("ApplyCommand", () =>
                    {
                        MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                            {
                                Section = "privacy profile fine tuning apply"
                            });

                        Container.Resolve<object>("ProfileApplyingViewModel");

                        // Current applies the rules as already stored, including fine-tunings,
                        // rather than a preset level.
                        Messenger.Default.Send(new ProfileApplyInitializeMessage { Level = PrivacyLevel.Current });
                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("ProfileApplying");
                    });
            }
        }

        public ICommand GoToQuestionaireCommand
        {
            get
            {
                return GetCommand("GoToQuestionaireCommand", () =>
                    {
                        // The message is handled in ProfileChooserViewModel, which stores "0" so
                        // later edits open the questionnaire.
                        Messenger.Default.Send(new ProfileFineTuningMessage { Enabled = false });
                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("ProfileQuestionaire");
                    });
            }
        }

        public ObservableCollection<ProfileFineTuningsTabItem> Items { get; set; }

        /// <summary>
        /// Index into Items of the tab that Reset and CheckAll act on; it must be in range whenever
        /// Items is non-empty.
        /// </summary>
        public int SelectedIndex { get; set; }

        public ICommand ResetCommand
        {
            get
            {
                return GetCommand<string>("ResetCommand", p =>
                {
                    // The parameter must be a PrivacyLevel name such as "Light"; any other text
                    // makes Enum.Parse throw before the task starts.
                    var targetLevel = (PrivacyLevel)Enum.Parse(typeof(PrivacyLevel), p);
                    TaskFactory.Start("LoadCurrentFineTuneItems " + targetLevel, () =>
                    {
                        // Nothing is loaded yet, so there is no tab to reset.
                        if (!Items.Any()) return;
                        // SelectedIndex is read when the task runs, not when the command was
                        // invoked.
                        UpdateItems(targetLevel, Items[SelectedIndex].Category);
                    });
                });
            }
        }


        public ICommand CheckAllCommand
        {
            get
            {
                return GetCommand("CheckAllCommand", CheckAllItems);
            }
        }

        public ProfileFineTuningsViewModel()
        {
            Items = new ObservableCollection<ProfileFineTuningsTabItem>();
            SelectedIndex = 0;
        }

        public void OnHideView()
        {
        }

        public bool OnShowView()
        {
            // Loading runs on a background task because it makes one service call per category.
            TaskFactory.Start("LoadFineTuneItems", () => LoadItems(PrivacyLevel.Current));

            return true;
        }

        private void LoadItems(PrivacyLevel level)
        {
            // Once the tree exists it is only refreshed. The existing item objects and their
            // ItemChanged subscriptions stay in place.
            if (Items.Any())
            {
                UpdateItems(level);
                return;
            }

            var newItems = new ObservableCollection<ProfileFineTuningsTabItem>();

            // Every category except Other and Statistics gets a tab unless its GetRules response
            // is null or not Success. A tab is still added when none of its subcategories has
            // rules.
            foreach (PrivacyProfileCategory cat in Enum.GetValues(typeof(PrivacyProfileCategory)))
            {
                if (cat == PrivacyProfileCategory.Other || cat == PrivacyProfileCategory.Statistics) continue;

                PrivacyRulesResponse response = PrivacyProfileService.GetRules(new PrivacyProfileGetArgs
				{ UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name, Level = level, Category = cat });

                if (response == null || response.Response != EResponse.Success)
                    continue;

                var tabItems = new System.Collections.Generic.List<ProfileCategoryListItem>();

                foreach (var subCategory in response.SubCategories)
                {
                    var subCat = ProfileRuleLocalization.SubCategoryFromId(subCategory);
                    var tabListItem = new ProfileCategoryListItem
                                {
                                    Name = subCategory,
                                    Caption = subCat.Item1,
                                    Items = new System.Collections.Generic.List<ProfileFineTuningsItem>()
                                };
                    // Rules are grouped by string equality of SubCategory, so a rule whose
                    // subcategory is not listed in response.SubCategories gets no item.
                    foreach (var rule in response.Rules.Where(rule => rule.SubCategory.Equals(subCategory)))
                    {
                        var ruleLocalized = ProfileRuleLocalization.TuningFromId(rule.Id.ToString());

                        var item = new ProfileFineTuningsItem
                        {
                            Selected = rule.IsEnabled,
                            Caption = ruleLocalized.Item1,
                            ToolTip = ruleLocalized.Item2,
                            IsSafe = rule.IsSafe,
                            RuleId = rule.Id,
                            RuleCategory = rule.Category
                        };
                        // This subscription is what turns a user's checkbox change into a service
                        // sync.
                        item.ItemChanged += RuleItemOnItemChanged;
                        tabListItem.Items.Add(item);
                    }
                    // Subcategories with no rules are left out of the tab.
                    if (tabListItem.Items.Any())
                    {
                        tabItems.Add(tabListItem);
                    }
                }
                var catLocalized = ProfileRuleLocalization.CategoryFromId(cat.ToString());
                newItems.Add(new ProfileFineTuningsTabItem
                {
                    Category = cat,
                    Header = catLocalized.Item1,
                    Items = tabItems
                });
            }

            // The tree is built off the UI thread; only the final add to the bound collection runs
            // on the dispatcher.
            Container.Resolve<Dispatcher>().Invoke(() => Items.AddRange(newItems));
        }

        private void UpdateItems(PrivacyLevel level)
        {
            // Requests the Statistics category, which the host answers with every rule; the loop
            // below looks up each rule across all tabs and skips a rule with no matching tab,
            // subcategory or id.
            var response = PrivacyProfileService.GetRules(new PrivacyProfileGetArgs
			{ UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name, Level = level, Category = PrivacyProfileCategory.Statistics });

            // Setting Selected below raises ItemChanged; the flag keeps those changes from being
            // synced back. The finally clears it even if the loop throws.
            _groupSynch = true;
            try
            {
                foreach (var rule in response.Rules)
                {
                    var ruleItem = Items.FirstOrDefault(it => it.Category == rule.Category)?.Items.FirstOrDefault(it => it.Name.Equals(rule.SubCategory))?.Items.
                        FirstOrDefault(it => it.RuleId == rule.Id);
                    if (ruleItem != null)
                        ruleItem.Selected = rule.IsEnabled;
                }
            }
            finally
            {
                _groupSynch = false;
            }
        }

        /// <summary>
        /// Reset works in two steps. The category is first synchronized to the target level on the
        /// service. Its Current rules are then read back and copied onto the items. For example,
        /// Reset "Light" on a tab synchronizes (Light, category) and then reads (Current,
        /// category).
        /// </summary>
        private void UpdateItems(PrivacyLevel level, PrivacyProfileCategory category)
        {
            try
            {
                PrivacyProfileService.Synchronize(new PrivacyProfileSynchArgs
                {
                    Level = level,
                    Category = category,
                });

                var response = PrivacyProfileService.GetRules(new PrivacyProfileGetArgs
				{ UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name, Level = PrivacyLevel.Current, Category = category });

                // Every failure below is caught at the end and only logged, so the command never
                // surfaces an error.
                if (response.Response != EResponse.Success)
                {
                    throw new Exception(string.Format("failed to get rules for category {0}, level {1}", category, level));
                }

                var item = Items.FirstOrDefault(item1 => item1.Category == category);

                if (item == null)
                {
                    throw new Exception(string.Format("category {0} is not found", category));
                }

                _groupSynch = true;
                foreach (var subCat in item.Items)
                {
                    foreach (var ruleItem in subCat.Items)
                    {
                        var rule = response.Rules.FirstOrDefault(r => r.Id == ruleItem.RuleId);

                        if (rule == null)
                        {
                            // Aborting here leaves items earlier in the loop updated and later
                            // ones unchanged.
                            throw new Exception(string.Format("no rule for item with id {0} found", ruleItem.RuleId));
                        }

                        ruleItem.Selected = rule.IsEnabled;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.PrivacyProfile, "Can't update items, error = " + ex.Message);
            }
            // The flag is cleared after the catch, so a failure part-way still re-enables per-item
            // syncing.
            _groupSynch = false;
        }

        private void RuleItemOnItemChanged(ProfileFineTuningsItem item)
        {
            // Bulk operations sync the whole category themselves.
            if (_groupSynch)
            {
                return;
            }

            Log.Verbose(LogModule.PrivacyProfile, "RuleItemOnItemChanged id:" + item.RuleId + " cat:" + item.RuleCategory + " -> " + item.Selected + "  (" + item.Caption + ")" );

            // One sync is sent per toggle. item.Selected is read when the task runs, so a quick
            // second toggle may be sent with the newer value twice.
            TaskFactory.Start("SynchronizeRuleItemSelected",
                              () =>
                              PrivacyProfileService.Synchronize(new PrivacyProfileSynchArgs { Id = item.RuleId, Category = item.RuleCategory, IsEnabled = item.Selected }));
        }

        private void CheckAllItems()
        {
            if (Items.Any())
            {
                _groupSynch = true;
				// Only the tab at SelectedIndex is checked, not every category.
				foreach (var item in Items[SelectedIndex].Items )
				{
					foreach( var rule in item.Items)
					{
						rule.Selected = true;
					}
				}
                // Instead of one sync per rule, a single category-wide enable is sent. The flag
                // stays raised until that task finishes, so item changes made before then are not
                // synced.
                SynchronizeRules(true, () => _groupSynch = false);
            }
        }

        /// <summary>
        /// syncronizes all rules of the selected category
        /// </summary>
        /// <param name="enabled">if this is true all items will be enabled, otherwise disabled</param>
        /// <param name="onFinishedAction">called when the synchronization task has finished</param>
        private void SynchronizeRules(bool enabled, Action onFinishedAction = null)
        {
            // The category is taken from SelectedIndex when the task runs. Errors are logged and
            // swallowed, so onFinishedAction is still called after a failure.
            TaskFactory.Start("SynchronizeRules", () =>
            {
                try
                {
                    if (Items.Any())
                    {
                        PrivacyProfileService.Synchronize(new PrivacyProfileSynchArgs
                        {
                            Category = Items[SelectedIndex].Category,
                            IsEnabled = enabled,
                        });
                    }

                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.UI, "Unable to synchronize privacy rules: " + ex.Message);
                }
                if (onFinishedAction != null)
                {
                    onFinishedAction();
                }
            });

        }
    }
}
