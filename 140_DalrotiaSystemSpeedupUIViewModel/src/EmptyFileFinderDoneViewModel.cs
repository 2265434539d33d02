/*
 * Fills in the done page for the empty file finder. On show it asks the service how many files
 * were cleaned and builds the subtitle from that count, and its done command returns to the
 * dashboard through the main wizard view model.
 */
using System.Windows;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class EmptyFileFinderDoneViewModel : DonePageViewModel, IViewModelEvents
    {
        public override string DoneTitle { get; set; } = Localization.EmptyFileFinderDoneTitle;
        public override string DoneSubTitle { get; set; } ="";

        [Dependency]
        public IEmptyFileFinderServiceClient EmptyFileFinder { get; set; }

        public override ICommand DoneCommand
        {
            get
            {
                return GetCommand("DoneCommand", () =>
                {
                    var mainViewModel = Container.Resolve<object>("EmptyFileFinderMainViewModel") as EmptyFileFinderMainViewModel;
                    // Passes false, where the clean page's cancel path passes true.
                    mainViewModel?.ExitToDashboard(false);
                });
            }
        }

        public void OnHideView()
        {
        }

        public bool OnShowView()
        {
            var cleanResultResponse = EmptyFileFinder.QueryCleanResult();

            // Only a count of exactly 1 uses the singular text; 0 and counts such as 5 go through
            // the plural format with the number inserted.
            DoneSubTitle = cleanResultResponse.CleanedCount == 1 ? Localization.EmptyFileFinderDoneSubtitleSingular : string.Format(Localization.EmptyFileFinderDoneSubtitle, cleanResultResponse.CleanedCount);
            Update("DoneSubTitle");

            return true;
        }
    }
}
