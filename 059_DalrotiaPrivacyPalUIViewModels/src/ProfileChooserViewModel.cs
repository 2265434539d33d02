/*
 * Drives the privacy profile chooser screen. The chooser keeps one selected privacy level, exposed
 * as three radio-style booleans. The level is seeded by a ProfileChooserInitializeMessage. Apply
 * hands the level to the profile-applying screen by message. Editing the current profile switches
 * to Custom and opens the fine-tunings page or the questionnaire. A ProfileFineTuningMessage
 * stores which of those two pages to prefer in the "UserInterface/ShowProfileFineTunings" setting,
 * and ShowFineTuningsPage reads that setting back.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ProfileChooserViewModel : ViewModel2
    {
        [Dependency]
        public IPrivacyProfileServiceClient ProfileService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        /// <summary>
        /// Both registrations are made at construction, so messages sent before the dependency
        /// properties are injected still reach this instance.
        /// </summary>
        public ProfileChooserViewModel()
        {
            Messenger.Default.Register<ProfileChooserInitializeMessage>(this, HandleProfileChooserInitializeMessage);
            Messenger.Default.Register<ProfileFineTuningMessage>(this, HandleProfileFineTuningMessage);
        }

        /// <summary>
        /// Standard is the level shown until an initialize message or a radio selection replaces
        /// it.
        /// </summary>
        PrivacyLevel _selectedPrivacyLevel = PrivacyLevel.Standard;

        /// <summary>
        /// Serializes the Mixpanel event and settings write from concurrent fine-tuning messages,
        /// so each event stays paired with the setting write that follows it.
        /// </summary>
        readonly object _synchObject = new object();

        void HandleProfileFineTuningMessage(ProfileFineTuningMessage obj)
        {
            // The service calls run on a background task, keeping the message sender free.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () => ChangeFineTumingPageEnabled(obj.Enabled));
        }

        void ChangeFineTumingPageEnabled(bool enabled)
        {
            lock (_synchObject)
            {
                MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                {
                    Section = enabled ? "privacy profile switch to fine tunings" : "privacy profile switch to questionaire"
                });
                // The setting is stored as "1" or "0"; ShowFineTuningsPage treats only "1" as
                // true.
                SettingsService.SetValue(new SettingsSetArgs { Section = "UserInterface", Key = "ShowProfileFineTunings", Value = enabled ? "1" : "0" });
            }
        }

        void HandleProfileChooserInitializeMessage(ProfileChooserInitializeMessage msg)
        {
            _selectedPrivacyLevel = msg.Level;

            // All three are refreshed because a new level can change every one of the booleans at
            // once.
            Update("LightProfileSelected");
            Update("StandardProfileSelected");
            Update("CustomProfileSelected");
        }

        public System.Windows.Input.ICommand NotNowCommand
        {
            get
            {
                return GetCommand("NotNowCommand", () =>
                {
                    MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                    {
                        Section = "privacy profile not now"
                    });

                    // The switch back to the dashboard is marshalled onto the resolved
                    // dispatcher's thread.
                    Container.Resolve<Dispatcher>().Invoke(
                        () =>
                            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("DashBoard",
                                PanelAnimationInfo.Animation.ZoomIn, PanelAnimationInfo.Direction.Backward));
                });
            }
        }

        public System.Windows.Input.ICommand ApplyCommand
        {
            get
            {
                return GetCommand("ApplyCommand", () =>
                    {
                        MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                            {
                                Section = "privacy profile apply"
                            });

                        // The applying view model is resolved before the message is sent, so it
                        // has been created by the time the message goes out.
                        Container.Resolve<object>("ProfileApplyingViewModel");

                        Messenger.Default.Send(new ProfileApplyInitializeMessage { Level = _selectedPrivacyLevel });
                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("ProfileApplying");
                    });
            }
        }

        /// <summary>
        /// Returns true only when the settings read succeeds with the value "1"; a failed read or
        /// any other value gives false.
        /// </summary>
        private bool ShowFineTuningsPage()
        {
            var response = SettingsService.GetValue(new SettingsGetArgs
			{
				Section = "UserInterface",
				Key = "ShowProfileFineTunings",
				Default = Defaults.ShowProfileFineTunings
			});

			if (response.Response == EResponse.Success)
            {
                return response.Value.Equals("1");
            }
            return false;
        }

        public ICommand CurrentProfileEditCommand
        {
            get
            {
                // A null parameter defers to the stored preference. true or false forces the
                // fine-tunings or questionnaire page; for example, null with a stored "0" opens
                // "ProfileQuestionaire".
                return GetCommand<bool?>("CurrentProfileEditCommand", forceProfileFineTunings =>
                    {
                        // The service is moved to the Custom level before navigating, so both
                        // pages work on the custom profile.
                        ProfileService.Synchronize(new PrivacyProfileSynchArgs { Level = PrivacyLevel.Custom });
                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView((forceProfileFineTunings ?? ShowFineTuningsPage()) ? "ProfileFineTunings" : "ProfileQuestionaire");
                    });
            }
        }

        public bool LightProfileSelected
        {
            get { return _selectedPrivacyLevel == PrivacyLevel.Light; }
            set
            {
                // A false assignment is ignored. Leaving this level only happens when another
                // property is set true.
                if (value)
                {
                    _selectedPrivacyLevel = PrivacyLevel.Light;
                }
            }
        }

        public bool StandardProfileSelected
        {
            get { return _selectedPrivacyLevel == PrivacyLevel.Standard; }
            set
            {
                if (value)
                {
                    _selectedPrivacyLevel = PrivacyLevel.Standard;
                }
            }
        }

        public bool CustomProfileSelected
        {
            get { return _selectedPrivacyLevel == PrivacyLevel.Custom; }
            set
            {
                // The extra check sends the click event and the Custom synchronize only on an
                // actual change into Custom, not on a repeated true.
                if (value && _selectedPrivacyLevel != PrivacyLevel.Custom)
                {
                    _selectedPrivacyLevel = PrivacyLevel.Custom;

                    MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                    {
                        Section = "privacy profile custom"
                    });

                    ProfileService.Synchronize(new PrivacyProfileSynchArgs { Level = PrivacyLevel.Custom });
                }
            }
        }
    }
}
