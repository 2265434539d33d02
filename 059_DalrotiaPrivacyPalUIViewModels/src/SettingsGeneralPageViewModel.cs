/*
 * Builds the general settings page (a description, a language selector and an expander holding a
 * reset button) once the container is injected, and keeps it current through messenger events.
 * General refresh messages and window message 1026 reload every item. License messages and every
 * show update the pro features. The reset command clears stored settings, then broadcasts a
 * refresh for every setting name. The base class walks items one level into expanders, and it
 * queries drive lists on a background task, optionally waiting for them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
     class SettingsGeneralPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        [Dependency]
        public IMessageBox MessageBox { get;set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get;set; }

        /// <summary>
        /// Items are built here because each parameter object takes the Container. The listeners
        /// register only after Items exists, so a refresh handler never sees it null.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // initialize parameters.
            InitializeParameters();

            // register message listeners
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
            Messenger.Default.Register<WindowMessage>(this, WindowMessage);
        }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        private void InitializeParameters()
        {
            // Advanced items nested in the expander below; the base-class walkers reach them
            // through the expander's Items.
            var integrations = new ObservableCollection<SettingsParameterInfo>()
            {
                new SettingsParameterButtonInfo(Container)
                {
                    Title = Localization.SettingsReset,
                    Description = Localization.SettingsResetDescription,
                    ButtonText = Localization.SettingsResetButton,
                    Section = "General",
                    Key = "Reset",
                    ButtonCommand = ResetSettingsCommand,
                },
            };

            Items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container)
                {
                    Description = Localization.SettingsGeneralDescription,
                    Section = "General",
                    Key = "Description",
                },
                new SettingsGeneralLanguageboxInfo(Container)
                {
                    Title = Localization.SettingsLanguage,
                    Section = "General",
                    Key = "UILanguage",
                },
                new SettingsParameterExpanderInfo(Container)
                {
                    Title = "",
                    Items = integrations,
                    StringCollapsed = Localization.ShowAdvanced,
                    StringExpanded = Localization.HideAdvanced,
                },
            };
        }

        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // The two checks are independent: General reloads the values, and License refreshes
            // the pro-only features.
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
            switch (msg.Message)
            {
                // Code 1026 reloads all item values; other codes are ignored.
                case 1026:
                    {
                        ReloadItems(Items);
                    }
                    break;
            }
        }

        #region IViewModelEvents

        public bool OnShowView()
        {
            UpdateProFeatures(Items);
            return true;
        }

        public void OnHideView()
        {
        }
        #endregion

        #region Commands

        private ICommand ResetSettingsCommand
        {
            get
            {
                return GetCommand("ResetSettingsCommand", () =>
                {
                    // The dialog returns a nullable bool. Only true resets the settings; null or
                    // false leaves them unchanged.
                    var result = MessageBox.Show(Localization.SettingsResetConfirmation, Localization.DalrotiaPrivacyOptimizer, MessageBoxButton.YesNo, MessageBoxImage.None);
                    if (result != null && result == true)
                    {
                        SettingsService.ResetValues();
                        // Reflection collects every public static string field of
                        // RefreshSettingsMessageName, constants included, so every listening page
                        // reloads, this one too through General. A name added there is broadcast
                        // without any change here.
                        foreach (var settingName in typeof(RefreshSettingsMessageName).GetFields(BindingFlags.Static | BindingFlags.Public).Select(settingName => settingName.GetValue(null)).OfType<string>())
                        {
                            Messenger.Default.Send(new RefreshSettingsMessage { Name = settingName });
                        }
                    }
                });
            }
        }

        #endregion
    }

    public class SettingsPagesBaseViewModel: ViewModel2
    {
        protected void ReloadItems(ObservableCollection<SettingsParameterInfo> items)
        {
            // An empty collection does nothing; a null one fails at Any.
            if (items.Any())
            {
                foreach (var item in items)
                {
                    item.Reload();

                    // Only one level of nesting is walked: expander children are reloaded, but
                    // children of an expander inside an expander are not reached.
                    if (item is SettingsParameterExpanderInfo)
                    {
                        foreach (var subitem in ((SettingsParameterExpanderInfo)item).Items)
                        {
                            subitem.Reload();
                        }
                    }
                }
            }
        }

        protected void UpdateProFeatures(ObservableCollection<SettingsParameterInfo> items)
        {
            if (items.Any())
            {
                foreach (var item in items)
                {
                    item.UpdateProFeature();

                    if (item is SettingsParameterExpanderInfo)
                    {
                        foreach (var subitem in ((SettingsParameterExpanderInfo)item).Items)
                        {
                            subitem.UpdateProFeature();
                        }
                    }
                }
            }
        }

        protected void UpdateDriveLists(ObservableCollection<SettingsParameterInfo> items, bool async)
        {
            if (items.Any())
            {
                // The drive items are copied into a list first, so the background task does not
                // enumerate the observable collection itself.
                var driveItems = items.OfType<SettingsParameterDriveListInfo>().Select(item => item).ToList();
                var task = TaskFactory.Start("UpdateDriveLists", () =>
                {
                    foreach (var settingsParameterDriveListInfo in driveItems)
                    {
                        settingsParameterDriveListInfo.QueryDrives();
                    }
                });
                if (!async)
                {
                    // When async is false, the caller waits on the task for at most 60 × 1000 = 60
                    // 000 ms, which is one minute.
                    task.Wait(60 * 1000 /*miliseconds*/);
                }
            }
        }
    }
}
