/*
 * Backs the privacy-profile questionnaire screen. It fetches the every-session rules for a privacy
 * level from the profile service on a background task, turns them into sorted, localized checklist
 * items and, on the UI dispatcher, fills or refreshes Items. Ticking one item sends that rule's
 * new state to the service. The check-all path marks every item and sends one bulk synchronize,
 * using _groupSynch to mute the per-item handler meanwhile. The commands move the main window
 * between the chooser, fine-tuning and applying views, and the not-now and apply paths report a
 * click event first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Styles.Controls;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ProfileQuestionaireViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Set while CheckAllItems changes every item so that OnQuestionaireItemChangedHandler
        /// skips per-item synchronization. Only the callback passed to SynchronizeRules clears it,
        /// after the bulk call has finished or failed.
        /// </summary>
        private bool _groupSynch;

        [Dependency]
        public IPrivacyProfileServiceClient PrivacyProfileService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public ObservableCollection<ProfileQuestionaireListItem> Items { get; set; }

        public ICommand FineTuneCommand
        {
            get
            {
                // Sends a fine-tuning message with Enabled set, then switches the main window to
                // the ProfileFineTunings view. The main window view model is resolved from the
                // container by its registered name.
                return GetCommand("FineTuneCommand", () =>
                {
                    var msg = new ProfileFineTuningMessage
                    {
                        Enabled = true
                    };
                    Messenger.Default.Send(msg);

                    var vm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    vm.SetContentView("ProfileFineTunings", PanelAnimationInfo.Animation.FadeScale, PanelAnimationInfo.Direction.LeftRight);
                });
            }
        }

        public ICommand ResetCommand
        {
            get
            {
                return GetCommand<string>("ResetCommand", (p) =>
                {
                    // The bound parameter must be the exact name of a PrivacyLevel member, such as
                    // "Questionaire"; Enum.Parse throws on any other string.
                    PrivacyLevel level = (PrivacyLevel)Enum.Parse(typeof(PrivacyLevel), p);
                    ResetItemsSelected(level);
                });
            }
        }

        public ICommand CheckAllCommand
        {
            get
            {
                return GetCommand("CheckAllCommand", () =>
                {
                    CheckAllItems();
                });
            }
        }

        public ICommand NotNowCommand
        {
            get
            {
                return GetCommand("NotNowCommand", () =>
                {
                    //send an event that the user decided not right now
                    MixpanelService.SendClickEvent(
                        new MixpanelEventSectionArgs { Section = "privacy profile questionaire not now" });

                    var vm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    vm.SetContentView("ProfileChooser", PanelAnimationInfo.Animation.FadeScale, PanelAnimationInfo.Direction.LeftRight);
                });
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                // Reports the click, then tells the applying view which level to apply (the
                // questionnaire level here), and only then switches to the ProfileApplying view.
                return GetCommand("ApplyCommand", () =>
                {
                    //send an event that the user pressed apply button
                    MixpanelService.SendClickEvent(
                        new MixpanelEventSectionArgs { Section = "privacy profile questionaire apply" });
                    var progressVM = Container.Resolve<object>("ProfileApplyingViewModel");
                    Messenger.Default.Send(new ProfileApplyInitializeMessage { Level = PrivacyLevel.Questionaire });

                    var vm = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    vm.SetContentView("ProfileApplying", PanelAnimationInfo.Animation.FadeScale, PanelAnimationInfo.Direction.LeftRight);
                });
            }
        }

        public ProfileQuestionaireViewModel()
        {
            // Created once; LoadItems fills it on the first load and afterwards only updates
            // entries in place, so bindings keep the same collection instance.
            Items = new ObservableCollection<ProfileQuestionaireListItem>();
        }

        #region IViewModelEvents
        public bool OnShowView()
        {
            // Runs on every show. The first load fills the empty collection, and later loads
            // refresh the Selected flags of the existing items from the service.
            TaskFactory.Start("LoadQuestionaireItems", () =>
                {
                    LoadItems(PrivacyLevel.Questionaire);
                });
            return true;
        }

        public void OnHideView()
        {
        }
        #endregion

        private void ResetItemsSelected(PrivacyLevel level)
        {
            // Reloads the rules of the requested level into the same items, so the checkboxes show
            // that level's rule states.
            TaskFactory.Start("LoadQuestionaireItems " + level, () =>
            {
                LoadItems(level);
            });
        }

        /// <summary>
        /// Marks every item selected with per-item sync muted, then asks the service to enable the
        /// rules in one call. The flag is reset by the completion callback rather than here,
        /// because the bulk call runs on a background task and finishes later.
        /// </summary>
        private void CheckAllItems()
        {
            _groupSynch = true;
            foreach (var i in Items)
            {
                i.Selected = true;
            }
            SynchronizeRules(true, () => _groupSynch = false);
        }

        /// <summary>
        /// Orders items by the position of their common option id in the localization table; ids
        /// missing from the table get index -1 and sort before all known ones. Example: indexes 3
        /// and 1 give 3 - 1 = 2, so x goes after y.
        /// </summary>
        private class CommonOptionIndexComparer : IComparer<ProfileQuestionaireListItem>
        {
            #region IComparer<ProfileQuestionaireListItem> Members

            public int Compare(ProfileQuestionaireListItem x, ProfileQuestionaireListItem y)
            {
                return ProfileRuleLocalization.CommonOptionIndexFromId(x.RuleCommonOptionId)
                    - ProfileRuleLocalization.CommonOptionIndexFromId(y.RuleCommonOptionId);
            }

            #endregion
        }

        /// <summary>
        /// Calls the service synchronously, so it runs on background tasks; only the collection
        /// update is marshalled to the dispatcher. When the service returns null or a non-success
        /// response, newItems stays empty.
        /// </summary>
        private void LoadItems(PrivacyLevel level)
        {
            var newItems = new List<ProfileQuestionaireListItem>();

            var ruleResponse = PrivacyProfileService.GetRules(new PrivacyProfileGetArgs
                                                                  {
                                                                      UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name,
                                                                      Level = level,
                                                                      Category = PrivacyProfileCategory.EverySession
                                                                  });
            if (ruleResponse != null && ruleResponse.Response == EResponse.Success)
            {
                foreach (var i in ruleResponse.Rules)
                {
                    // Item1 is the localized caption; an id missing from the table falls back to
                    // the id itself.
                    var item = ProfileRuleLocalization.CommonOptionFromId(i.CommonOptionId);
                    var newItem = new ProfileQuestionaireListItem
                                              {
                                                  Caption = item.Item1,
                                                  EditCommand = null,
                                                  Selected = i.IsEnabled,
                                                  RuleCommonOptionId = i.CommonOptionId,
                                              };
                    // Attached to every fresh item. In the update branch below these new items are
                    // discarded, and the existing items keep the handlers attached on the first
                    // load.
                    newItem.ItemChanged += OnQuestionaireItemChangedHandler;
                    newItems.Add(newItem);
                }
                // The sort gives a fixed display order, which is what lets the refresh branch
                // match items by position.
                newItems.Sort(new CommonOptionIndexComparer());
            }
            Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(new Action(() =>
                {
                    // Items is filled only when it is empty; otherwise a refresh must match the
                    // existing list exactly.
                    if (!Items.Any())
                    {
                        Items.AddRange(newItems);
                    }
                    else
                    {
                        // A count mismatch throws on the dispatcher instead of rebuilding the
                        // list. This includes an empty newItems after a failed service call.
                        if (Items.Count != newItems.Count)
                            throw new System.Exception("Can't update Questionnaire items: a different number of new items");
                        for (int i = 0; i < Items.Count; i++)
                        {
                            // Each position must carry the same id. Existing [A, B] with new [A,
                            // B] copies Selected across, while new [B, A] throws.
                            if (Items[i].RuleCommonOptionId != newItems[i].RuleCommonOptionId)
                                throw new System.Exception("Can't update Questionnaire items: an incorrect order of new items");
                            Items[i].Selected = newItems[i].Selected;
                        }
                    }
                }));
        }

        private void OnQuestionaireItemChangedHandler(ProfileQuestionaireListItem item)
        {
            // Ignored during check-all, where one bulk synchronize replaces the per-item calls.
            if (_groupSynch)
                return;
            TaskFactory.Start("SynchronizeItemSelected", () =>
            {
                // Sends only this rule's id and its new state, for the every-session category.
                PrivacyProfileService.Synchronize(new PrivacyProfileSynchArgs
                    {
                        CommonOptionId = item.RuleCommonOptionId,
                        Category = PrivacyProfileCategory.EverySession,
                        IsEnabled = item.Selected
                    });
            });
        }

        private void SynchronizeRules(bool enabled, Action onFinishedAction = null)
        {
            TaskFactory.Start("SynchronizeRules", () =>
                    {
                        // Failures are logged and swallowed so that the finish action below still
                        // runs; without that, _groupSynch would stay set and every later
                        // single-item change would be ignored.
                        try
                        {
                            PrivacyProfileService.Synchronize(new PrivacyProfileSynchArgs
                            {
                                IsEnabled = enabled
                            });
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(LogModule.MSG_CODE_CONTROLLER_FLOW, "Unable to synchronize questionaire rules: " + ex.Message);
                        }
                        if (onFinishedAction != null)
                            onFinishedAction();
                    });
        }
    }
}
