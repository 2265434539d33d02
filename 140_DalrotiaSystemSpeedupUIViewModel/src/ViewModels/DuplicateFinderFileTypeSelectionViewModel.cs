/*
 * File type selection step of the duplicate finder. Back goes to the folder selection page and
 * Next to the scan page; both resolve the duplicate finder main view model by name each time and
 * do nothing if it cannot be resolved. The option below the Next button reads and writes the
 * ignore-small-files setting directly through the settings service.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    public class DuplicateFinderFileTypeSelectionViewModel : FileTypeSelectionViewModel
    {
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        public override string Title { get; set; } = Localization.DuplicateFinderTitle;
        public override string SubTitle { get; set; } = Localization.DuplicateFinderDesc;
        public override string NextButtonOptionText { get; set; } = Localization.DuplicateFinderScanOption;

        public override ICommand BackCommand => this.GetCommand("BackCommand", () =>
        {
            (this.Container.Resolve<object>(nameof(DuplicateFinderMainViewModel)) as DuplicateFinderMainViewModel)?.SetActivePage("DuplicateFinderFolderSelection");
        });

        /// <summary>
        /// Next can only run while at least one item is checked. The analytics event is sent after
        /// the page switch is requested.
        /// </summary>
        public override ICommand NextCommand => this.GetCommand("NextCommand", () =>
        {
            (this.Container.Resolve<object>(nameof(DuplicateFinderMainViewModel)) as DuplicateFinderMainViewModel)?.SetActivePage("DuplicateFinderScan");
            MixpanelHelper.SendClickEvent(MixpanelService, "duplicate finder scan click");
        },
            () => this.Items != null && this.Items.Any(t => t.IsChecked));

        public override bool NextButtonOptionValue
        {
            // The setting is stored as the string "1" or "0" under the Tools section. When it is
            // missing, the default "1" makes it read true; any stored value other than "1" reads
            // false.
            get => SettingsService.GetValue(new SettingsGetArgs { Section = "Tools", Key = "DuplicateFileFinderIgnoreSmallFiles", Default = 1.ToString() }).Value == 1.ToString();
            // No change notice is raised here, so a bound view learns the new value only when it
            // reads the property again.
            set => SettingsService.SetValue(new SettingsSetArgs { Section = "Tools", Key = "DuplicateFileFinderIgnoreSmallFiles", Value = (value) ? 1.ToString() : 0.ToString() });
        }

        public DuplicateFinderFileTypeSelectionViewModel()
        {
        }
    }
}
