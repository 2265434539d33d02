/*
 * Builds the storage settings page as three parameter descriptors and reloads them when the
 * defragmenter settings are refreshed. OnContainerSet fills Items before registering the refresh
 * handler, so the handler always finds Items filled.
 */
using System.Collections.ObjectModel;

using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    class SettingsStoragePageViewModel : ViewModel2
    {
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            InitializeParameters();

            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        void InitializeParameters()
        {
            var res = new ObservableCollection<SettingsParameterInfo>();

            res.Add(new SettingsParameterHeadlineInfo(this.Container)
            {
                Title = Localization.SettingsStorage,
                Description = Localization.SettingsStorageDescription,
            });

            // One entry covers two keys in the Defragmenter section: the enable flag
            // SkipLargerThanEnabled, off by default, and the size value SkipLargerThan, whose
            // default text is 10.
            res.Add(new SettingsParameterCheckboxEditInfo(this.Container)
            {
                FullTitle = Localization.SettingsSkipLargerThan,
                Description = Localization.SettingsSkipLargerThanDescription,
                Section = "Defragmenter",
                Key = "SkipLargerThanEnabled",
                EditDefault = "10",
                EditKey = "SkipLargerThan",
                Default = false,
            });

            res.Add(new SettingsParameterCheckboxInfo(this.Container)
            {
                Title = Localization.SettingsSuperMode,
                Description = Localization.SettingsSuperModeDescription,
                Section = "Defragmenter",
                Key = "SuperMode",
                Default = false,
            });


            Items = res;
        }

        /// <summary>
        /// The message arrives as object and is cast. A null message is ignored, and only the
        /// Defragmenter name makes every item call Reload; General or License names leave this page
        /// unchanged.
        /// </summary>
        private void RefreshSettings(object msg)
        {
            if (msg != null && ((RefreshSettingsMessage)msg).Name == RefreshSettingsMessageName.Defragmenter)
            {
                foreach (var item in Items)
                {
                    item.Reload();
                }
            }
        }
    }
}
