/*
 * Builds the General settings page as a list of parameter descriptors and keeps it in step with
 * messages from other parts of the UI. Once the container is set, InitializeParameters fills Items
 * and the page registers handlers for refresh, window and language messages. The reset command
 * asks for confirmation and resets the settings service. It then sends a refresh message for every
 * name in RefreshSettingsMessageName, and the General and License messages come back to this
 * page's own handler. Items holds a description, a language box, a silent mode entry and an
 * expander with the advanced entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class SettingsGeneralPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        #region Dependencied Properties

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        #endregion

        #region Public Members

        public object Texts => Container.Resolve<Localization>();

        #endregion

        #region Overridden Members

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // initialize parameters list
            InitializeParameters();

            // Registration comes after InitializeParameters, so a message received from here on
            // finds Items already filled.
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
            Messenger.Default.Register<WindowMessage>(this, WindowMessage);
            Messenger.Default.Register<SynchLanguageMessage>(this, SynchLangauge);
        }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        #endregion

        #region Commands

        private ICommand ResetSettingsCommand
        {
            get
            {
                return GetCommand(nameof(ResetSettingsCommand), () =>
                {
                    TaskFactory.Start("ResetSettingsTask", () =>
                    {
                        bool? result = MessageBox.Show(Localization.SettingsResetConfirmation, MessageBoxButton.YesNo, MessageBoxImage.Question, false);

                        // HasValue plus "not false" lets only a true answer through; a null or
                        // false result from the dialog skips the reset entirely.
                        if (result.HasValue && result != false)
                        {
                            SettingsService.ResetValues();

                            // Collects the values of all public static fields of
                            // RefreshSettingsMessageName by reflection; OfType drops any value
                            // that is not a string, so a new string constant added there joins the
                            // broadcast without changes here.
                            IEnumerable<string> names = typeof(RefreshSettingsMessageName).GetFields(BindingFlags.Static | BindingFlags.Public).Select(settingName => settingName.GetValue(null)).OfType<string>();
                            foreach (string name in names)
                            {
                                // send message to each sub-page view model, if they exist:
                                // they should re-read the setting values (example: the silent mode combo needs to select the first item again)
                                Messenger.Default.Send(new RefreshSettingsMessage { Name = name });
                            }
                        }
                    }, null);
                });
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds two collections: the advanced list, which ends up inside the expander, and the
        /// top-level list that becomes Items. The advanced list starts with the reset button, whose
        /// command is ResetSettingsCommand.
        /// </summary>
        private void InitializeParameters()
        {
            ObservableCollection<SettingsParameterInfo> parameters = new ObservableCollection<SettingsParameterInfo>();

            // settings reset
            parameters.Add(new SettingsParameterButtonInfo(Container)
            {
                Title         = Localization.SettingsReset,
                Description   = Localization.SettingsResetDescription,
                ButtonText    = Localization.SettingsResetButton,
                Section       = "General",
                Key           = "Reset",
                ButtonCommand = ResetSettingsCommand
            });

            // only show the complete logging checkbox on beta and debug versions
            ObservableCollection<SettingsParameterInfo> advancedParameters = parameters;

            // advancedParameters is the same collection as parameters, not a copy, so inserting at
            // index 0 puts the logging checkbox above the reset button; e.g. a license type of
            // "Beta" gives logging then reset, any value without "beta" gives reset alone.
            if (IsBetaOrDebugVersion())
            {
                advancedParameters.Insert(0, new SettingsParameterCheckboxInfo(Container)
                {
                    Title       = Localization.SettingsCompleteLogging,
                    Description = Localization.SettingsCompleteLoggingDescription,
                    Section     = "Logging",
                    Key         = "Complete",
                    Default     = false
                });
            }

            ObservableCollection<SettingsParameterInfo> generalParameters = new ObservableCollection<SettingsParameterInfo>();

            // description
            generalParameters.Add(new SettingsParameterPageDescriptionInfo(Container)
            {
                Description = Localization.SettingsGeneralDescription,
                Section     = "General",
                Key         = "Description"
            });

            generalParameters.Add(new SettingsGeneralLanguageboxInfo(Container)
            {
                Title   = Localization.SettingsLanguage,
                Section = "General",
                Key     = "UILanguage"
            });

            // silence mode
            generalParameters.Add(new SettingsParameterSilentModeInfo(Container)
            {
                Title      = Localization.SettingsSilentMode,
                Description = Localization.SettingsSilentModeDescription,
                Section    = "UserInterface",
                Key        = "SilentMode",
                Default    = false,
                Setting1Text    = Localization.SettingsSilentModeSetting1,
                Setting1Key     = "SilentModeOff",
                Setting1Options = new List<string>
                {
                    Localization.In4Hours,
                    Localization.In12Hours
                },
                ProFeature     = LicenseFeature.DisableSilentMode,
                ProBadgeOrigin = ShowUpgradeNowMessageOrigin.Settings,
                ProDefault     = false,
            });

            // expander panel for advanced settings
            generalParameters.Add(new SettingsParameterExpanderInfo(Container)
            {
                Title           = "",
                Items           = advancedParameters,
                StringCollapsed = Localization.ShowAdvanced,
                StringExpanded  = Localization.HideAdvanced
            });

            // Items is assigned as a whole only here; the refresh and show handlers work on this
            // same collection afterwards.
            Items = generalParameters;
        }

        /// <summary>
        /// The two checks are independent: a General name reloads the values of Items, a License
        /// name refreshes pro feature state, and any other name is ignored.
        /// </summary>
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.General)
            {
                ReloadItems(Items);
            }

            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateProFeatures(Items);
            }
        }

        private void WindowMessage(WindowMessage msg)
        {
            // Only a window message with code 1026 reloads the setting values; every other code is
            // ignored.
            if (msg.Message == 1026)
            {
                ReloadItems(Items);
            }
        }

        /// <summary>
        /// Passes the culture code to the first top-level language box; if Items holds none, the
        /// null-conditional call does nothing. Entries inside the expander are not searched.
        /// </summary>
        private void SynchLangauge(SynchLanguageMessage msg)
        {
            (Items.FirstOrDefault(item => item is SettingsGeneralLanguageboxInfo) as SettingsGeneralLanguageboxInfo)?.SynchLanguage(msg.CultureCode);
        }

        // method checks the license type (if the LicenseType value contains "beta") and it sets
        // the visibility of the CompleteLogging checkbox on the Settings -> General page
        private bool IsBetaOrDebugVersion()
        {
            // Reads General/LicenseType with an empty default and looks for "beta" anywhere in it,
            // ignoring case; e.g. "Beta Trial" gives true, an empty value gives false.
            return SettingsService.GetValue(new SettingsGetArgs { Section = "General", Key = "LicenseType", Default = string.Empty }).Value.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        /// <summary>
        /// Refreshes the pro feature state of Items each time the view is shown and returns true;
        /// OnHideView does nothing.
        /// </summary>
        public bool OnShowView()
        {
            UpdateProFeatures(Items);
            return true;
        }

        public void OnHideView()
        {
        }
    }
}
