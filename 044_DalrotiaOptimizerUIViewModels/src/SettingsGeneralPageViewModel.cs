/*
 * Builds the general settings page as a list of parameter descriptors and keeps that list in step
 * with messages from the rest of the application. OnContainerSet fills Items first and only then
 * registers three Messenger handlers, so each handler finds Items already built. Refresh and
 * window messages reload the descriptors or update their pro-feature state, and a language message
 * syncs the language box. Each showing of the view updates pro features again. The reset command
 * runs on a task, asks for confirmation, resets values through the settings service and then
 * broadcasts a refresh message for every name in RefreshSettingsMessageName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

using Microsoft.Practices.Unity;


namespace Dalrotia.Optimizer.UI.ViewModels
{
    class SettingsGeneralPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        public object Texts
        {
            get
            {
                return this.Container.Resolve<Localization>();
            }
        }

        /// <summary>
        /// Needs SettingsService already injected, because building the items reads the license
        /// type through it.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            InitializeParameters();

            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
            Messenger.Default.Register<WindowMessage>(this, WindowMessage);
            Messenger.Default.Register<SynchLanguageMessage>(this, SynchLangauge);
        }



        /// <summary>
        /// The advanced list is built first and only handed to the expander at the end. The
        /// resulting page order is description, language, silent mode, then the expander.
        /// </summary>
        void InitializeParameters()
        {
            var res = new ObservableCollection<SettingsParameterInfo>();

            var advanced = new ObservableCollection<SettingsParameterInfo>();
            advanced.Add(new SettingsParameterButtonInfo(this.Container)
            {
                Title = Localization.SettingsReset,
                Description = Localization.SettingsResetDescription,
                ButtonText = Localization.SettingsResetButton,
                Section = "General",
                Key = "Reset",
                ButtonCommand = this.ResetSettingsCommand
            });

            // Complete logging option is available only for beta builds
            if (this.IsBetaOrDebugVersion())
            {
                // Inserting at index 0 puts the logging checkbox above the reset button in the
                // advanced section.
                advanced.Insert(0, new SettingsParameterCheckboxInfo(this.Container)
                {
                    Title = Localization.SettingsCompleteLogging,
                    Description = Localization.SettingsCompleteLoggingDescription,
                    Section = "Logging",
                    Key = "Complete",
                    Default = false
                });
            }

            res.Add(new SettingsParameterPageDescriptionInfo(this.Container)
            {
                Description = Localization.SettingsGeneralDescription,
                Section = "General",
                Key = "Description",
            });

            res.Add(new SettingsGeneralLanguageboxInfo(this.Container)
            {
                Title = Localization.SettingsLanguage,
                Section = "General",
                Key = "UILanguage",
            });

            // Besides its own flag, this entry names a second key, SilentModeOff, with two
            // localized options, and carries the license feature and badge origin tied to it.
            res.Add(new SettingsParameterSilentModeInfo(this.Container)
            {
                Title = Localization.SettingsSilentMode,
                Description = Localization.SettingsSilentModeDescription,
                Section = "UserInterface",
                Key = "SilentMode",
                Default = false,
                Setting1Text = Localization.SettingsSilentModeSetting1,
                Setting1Key = "SilentModeOff",
                Setting1Options = new List<string>
                {
                    Localization.In4Hours,
                    Localization.In12Hours
                },
                ProFeature = LicenseFeature.DisableSilentModeOptions,
                ProBadgeOrigin = ShowUpgradeNowMessageOrigin.Settings_General_SilentMode,
                ProDefault = false
            });

            res.Add(new SettingsParameterExpanderInfo(this.Container)
            {
                Title = string.Empty,
                Items = advanced,
                StringCollapsed = Localization.ShowAdvanced,
                StringExpanded = Localization.HideAdvanced
            });

            Items = res;
        }

        /// <summary>
        /// The two checks are independent: a General message calls ReloadItems and a License
        /// message calls UpdateProFeatures on Items. Any other name leaves the page unchanged.
        /// </summary>
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // refresh only if there is a message from settings
            if (msg.Name == RefreshSettingsMessageName.General)
            {
                this.ReloadItems(this.Items);
            }

            if (msg.Name == RefreshSettingsMessageName.License)
            {
                this.UpdateProFeatures(this.Items);
            }
        }

        void WindowMessage(WindowMessage msg)
        {
            // Only the window message with number 1026 triggers a reload; every other message
            // number is ignored.
            if (msg.Message == 1026)
            {
                this.ReloadItems(Items);
            }
        }

        private void SynchLangauge(SynchLanguageMessage msg)
        {
            // Relies on the single language box that InitializeParameters always adds to the
            // top-level Items.
            var languageBox = this.Items.FirstOrDefault(item => item is SettingsGeneralLanguageboxInfo) as SettingsGeneralLanguageboxInfo;
            languageBox.SynchLanguage(msg.CultureCode);
        }

        /// <summary>
        /// Pro-feature state is updated every time the page is shown, and showing is never refused.
        /// </summary>
        public bool OnShowView()
        {
            this.UpdateProFeatures(this.Items);
            return true;
        }

        public void OnHideView()
        {
        }

        private ICommand ResetSettingsCommand
        {
            get
            {
                // The confirmation dialog and the reset both run inside a named task started from
                // the command.
                return base.GetCommand("ResetSettingsCommand", () =>
                {
                    TaskFactory.Start("ResetSettingsTask", () =>
                    {
                        var result = this.MessageBox.Show(Localization.SettingsResetConfirmation, MessageBoxButton.OKCancel, MessageBoxImage.Question, false);

                        // A null result and a false result both cancel, so nothing is reset unless
                        // the user confirms.
                        if (result != null && ((bool)result) == true)
                        {
                            this.SettingsService.ResetValues();

                            // notify other setting tabs that they have to refresh themselves
                            var settingNames = typeof(RefreshSettingsMessageName).GetFields(BindingFlags.Static | BindingFlags.Public).Select(settingName => settingName.GetValue(null)).OfType<string>();
                            // The names come from reflection over the public static string fields
                            // of RefreshSettingsMessageName, so any name defined there is
                            // broadcast as well. For example, General, License and Defragmenter
                            // each get one message, and this page's own handler reacts to General
                            // and License.
                            foreach (var settingName in settingNames)
                            {
                                Messenger.Default.Send(new RefreshSettingsMessage { Name = settingName });
                            }
                        }
                    }
                     );
                }
                );
            }
        }

        /// <summary>
        /// Reads General/LicenseType with an empty default and returns true when the text contains
        /// beta in any letter case, for example Beta or BETA-2. An empty value gives false.
        /// </summary>
        private bool IsBetaOrDebugVersion()
        {
            var getArgs = new SettingsGetArgs() { Section = "General", Key = "LicenseType", Default = string.Empty };
            return this.SettingsService.GetValue(getArgs).Value.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
