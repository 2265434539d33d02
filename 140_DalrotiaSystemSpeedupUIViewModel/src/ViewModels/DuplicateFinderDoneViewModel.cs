/*
 * Completion page for the duplicate finder. When shown, it asks the duplicate file finder service
 * for the clean result and builds the subtitle from the cleaned and total available sizes. The
 * done command asks the duplicate finder main view model to go back to the dashboard.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    public class DuplicateFinderDoneViewModel : DonePageViewModel, IViewModelEvents
    {
        [Dependency]
        public IDuplicateFileFinderServiceClient DuplicateFileFinder { get; set; }

        public override string DoneTitle { get; set; } = Localization.DuplicateFinderDoneTitle;
        /// <summary>
        /// Stays empty until OnShowView fills it.
        /// </summary>
        public override string DoneSubTitle { get; set; } = "";

        public override ICommand DoneCommand => this.GetCommand("DoneCommand", () =>
        {
            (this.Container.Resolve<object>(nameof(DuplicateFinderMainViewModel)) as DuplicateFinderMainViewModel)?.ExitToDashboard(false);
        });

        public void OnHideView()
        {
        }

        /// <summary>
        /// Both sizes pass through FileSizeConverter into the two placeholders of the subtitle
        /// format. The explicit Update is needed because DoneSubTitle raises no notice itself. The
        /// method always returns true.
        /// </summary>
        public bool OnShowView()
        {
            var data = DuplicateFileFinder.QueryCleanResult();

            var filesize = new FileSizeConverter();
            DoneSubTitle = string.Format(Localization.DuplicateFinderDoneSubtitle,
                filesize.Convert(data.CleanedSize, typeof(string), null, null),
                filesize.Convert(data.TotalAvailableSize, typeof(string), null, null)
            );

            this.Update(nameof(DoneSubTitle));

            return true;
        }
    }
}
