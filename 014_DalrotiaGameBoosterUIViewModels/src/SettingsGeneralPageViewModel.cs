/*
 * Builds the General settings page as a list of parameter entries and keeps that list current.
 * Once the container is set, InitializeParameters fills Items and the page subscribes to
 * RefreshSettingsMessage. A General message reloads every entry's value, while a License message
 * and each OnShowView call refresh the pro-feature state. After a Yes confirmation, the reset
 * command clears all settings through ISettingsService and then broadcasts one refresh message per
 * name in RefreshSettingsMessageName, so every listening settings page reloads, this one included.
 */
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    class SettingsGeneralPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        public object Texts { get { return Container.Resolve<Localization>(); } }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // Items is built before subscribing, so a refresh message never meets a null list.
            InitializeParameters();

            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        private void InitializeParameters()
        {
            var itemsExpanded = new ObservableCollection<SettingsParameterInfo>();

            // The reset button goes into the inner list, which is shown only inside the expander
            // added below.
            itemsExpanded.Add(new SettingsParameterButtonInfo(Container)
            {
                Title = Localization.SettingsReset,
                Description = Localization.SettingsResetDescription,
                ButtonText = Localization.SettingsResetButton,
                Section = SettingsSections.General,
                Key = "Reset",

                ButtonCommand = ResetSettingsCommand,
            });

            var itemsNotExpanded = new ObservableCollection<SettingsParameterInfo>();

            itemsNotExpanded.Add(new SettingsParameterPageDescriptionInfo(Container)
            {
                Description = Localization.SettingsGeneralDescription,
                Section = SettingsSections.General,
                Key = "Description"
            });

            itemsNotExpanded.Add(new SettingsGeneralLanguageboxInfo(Container)
            {
                Title = Localization.SettingsLanguage,
                Section = SettingsSections.General,
                Key = GeneralKeys.UILanguage
            });

            // The expander carries the advanced entries, and its label switches between the two
            // texts as it opens and closes.
            itemsNotExpanded.Add(new SettingsParameterExpanderInfo(Container)
            {
                Title = "",
                Items = itemsExpanded,
                StringCollapsed = Localization.ShowAdvanced,
                StringExpanded = Localization.HideAdvanced,
            });

            Items = itemsNotExpanded;

        }

        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.General)
            {
                ReloadItems(Items);
            }
            
            // This is checked independently of the General case, and a name that matches neither
            // check is ignored.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateProFeatures(Items);
            }
        }

        public bool OnShowView()
        {
            UpdateProFeatures(Items);

            return true;
        }

        public void OnHideView()
        {
        }

        private ICommand ResetSettingsCommand
        {
            get
            {
                return GetCommand("ResetSettingsCommand", () =>
                {
                    var result = MessageBox.Show(Localization.SettingsResetConfirmation, Localization.DalrotiaGameBooster,
                        MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    // The result is nullable: only a true result resets, while false or null
                    // leaves the settings untouched.
                    if (result.HasValue && result.Value != false)
                    {
                        SettingsService.ResetValues();

                        // Reflection collects the value of every public static field of
                        // RefreshSettingsMessageName that holds a string, constants included; if
                        // General and License were its only fields, this would yield two names.
                        var names = typeof(RefreshSettingsMessageName).GetFields(BindingFlags.Static | BindingFlags.Public).Select(settingName => settingName.GetValue(null)).OfType<string>();

                        foreach (string messageVariable in names)
                        {
                            Messenger.Default.Send(new RefreshSettingsMessage() { Name = messageVariable });
                        }
                    }
                });
            }
        }
    }
}
