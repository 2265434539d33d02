// The free-up-space board ("FreeUpSpaceBoard"), the page the file finders' wizards exit to
// (FileFinderMainViewModel.ExitToDashboard), which no first-commit file declares; it opens each of those wizards.
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Hub page of the file finders: each command shows that finder's wizard in the main window.
    /// </summary>
    public class FreeUpSpaceBoardViewModel : ViewModel2
    {
        public ICommand LargeFileFinderCommand => GetCommand("LargeFileFinderCommand", () => ShowTool("LargeFileFinderMain"));

        public ICommand LargeFolderFinderCommand => GetCommand("LargeFolderFinderCommand", () => ShowTool("LargeFolderFinderMain"));

        public ICommand EmptyFileFinderCommand => GetCommand("EmptyFileFinderCommand", () => ShowTool("EmptyFileFinderMain"));

        public ICommand DuplicateFinderCommand => GetCommand("DuplicateFinderCommand", () => ShowTool("DuplicateFinderMain"));

        /// <summary>
        /// The wizard slides in from the right; its exit back here slides to the left.
        /// </summary>
        private void ShowTool(string viewKey)
        {
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel"))
                .SetContentView(viewKey, PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Right);
        }
    }
}
