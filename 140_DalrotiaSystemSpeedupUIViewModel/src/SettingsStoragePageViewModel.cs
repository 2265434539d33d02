/*
 * Builds the Storage settings page from a headline and two Defragmenter entries, and reloads them
 * when a refresh message with the Defragmenter name arrives. Unlike the General and Startup pages,
 * it derives from ViewModel2 directly and reloads each item itself rather than through shared
 * helpers.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class SettingsStoragePageViewModel : ViewModel2
    {
        #region Public Members

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        #endregion

        #region Overridden Methods

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // initialize parameters list
            InitializeParameters();

            // message received from settings window when user selects restore default settings
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        #endregion

        #region Private Members

        private void InitializeParameters()
        {
            // The headline has no Section or Key. The checkbox-with-edit entry stores its checkbox
            // under SkipLargerThanEnabled and its edit value under SkipLargerThan; the edit
            // defaults to "10" and the checkbox to false.
            ObservableCollection<SettingsParameterInfo> items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterHeadlineInfo(Container)
                {
                    Title       = Localization.SettingsStorage,
                    Description = Localization.SettingsStorageDescription
                },
                new SettingsParameterCheckboxEditInfo(Container)
                {
                    FullTitle   = Localization.SettingsSkipLargerThan,
                    Description = Localization.SettingsSkipLargerThanDescription,
                    Section     = "Defragmenter",
                    Key         = "SkipLargerThanEnabled",
                    EditDefault = "10",
                    EditKey     = "SkipLargerThan",
                    Default     = false
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title       = Localization.SettingsSuperMode,
                    Description = Localization.SettingsSuperModeDescription,
                    Section     = "Defragmenter",
                    Key         = "SuperMode",
                    Default     = false
                }
            };

            Items = items;
        }

        private void RefreshSettings(object msg)
        {
            // The handler takes object and pattern-matches, so a message of another type or with
            // another name, e.g. BootOptimizer, is ignored; a match calls Reload on every item,
            // the headline included.
            if (msg is RefreshSettingsMessage rMsg && rMsg.Name == RefreshSettingsMessageName.Defragmenter)
            {
                foreach (SettingsParameterInfo item in Items)
                {
                    item.Reload();
                }
            }
        }
        #endregion
    }
}
