/*
 * Runs a multi-page wizard by page name. A derived class supplies the ordered page list and the
 * name of its type-selection page. The base class opens the first page when none is active, jumps
 * to the type-selection page on NextPage, and picks the slide direction by comparing page
 * positions. ExitToDashboard clears the active page and asks the main window view model, resolved
 * from the container by name, to show the dashboard board. ScanResult pairs a service response
 * with a list of folders.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ScanResult
    {
        public Core.Services.Interface.EResponse Response;
        public List<LargeFolder> Result;
    }

    public abstract class FileFinderMainViewModel : ProxyViewModel
    {
        protected abstract string TypeSelectionPageName { get; }

        protected abstract List<string> _pagesInOrder { get; }

        public void ExitToDashboard(bool backAnimation)
        {
            // Clearing ActivePage first means the next InitializeView starts again at the first
            // page of the list.
            ActivePage = null;
            ((MainWindowViewModel) Container.Resolve<object>("MainWindowViewModel"))
                .SetContentView("FreeUpSpaceBoard", PanelAnimationInfo.Animation.Slide, 
                    backAnimation ? PanelAnimationInfo.Direction.Left : PanelAnimationInfo.Direction.Right);
        }

        protected override void InitializeView()
        {
            // Keeps the current page when the view is shown again, so coming back mid-flow resumes
            // on the same page.
            if (ActivePage == null)
            {
                SetActivePage(_pagesInOrder.First());
            }

            // Raised even when the page did not change, so the view rebinds to ActivePage.
            Update("ActivePage");
        }

        public void NextPage()
        {
            SetActivePage(this.TypeSelectionPageName);
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            // Pages are matched by runtime type name, so each view class name must equal an entry
            // in _pagesInOrder, and unknown names get index -1. For example, LargeFileFinderScan
            // (2) to LargeFileFinderResults (3) slides Right, while going back or matching indexes
            // slide Left. With no active page, activeName is null (index -1), so any listed page
            // slides Right.
            var newName = newView.GetType().Name;
            var activeName = this.ActivePage?.GetType().Name;


            if (_pagesInOrder.IndexOf(newName) > _pagesInOrder.IndexOf(activeName))
            {
                direction = PanelAnimationInfo.Direction.Right;
                animation = PanelAnimationInfo.Animation.Slide;
            }
            else
            {
                direction = PanelAnimationInfo.Direction.Left;
                animation = PanelAnimationInfo.Animation.Slide;
            }

        }
    }

    public class LargeFileFinderMainViewModel : FileFinderMainViewModel
    {
        public LargeFileFinderMainViewModel()
        {
            Name = "LargeFileFinder";
        }

        /// <summary>
        /// A new list on each get; its order decides slide direction and its first entry is the
        /// start page.
        /// </summary>
        protected override List<string> _pagesInOrder
        {
            get
            {
                return new List<string>
                {
                    "LargeFileFinderFolderSelection",
                    "LargeFileFinderFileTypeSelection",
                    "LargeFileFinderScan",
                    "LargeFileFinderResults",
                    "LargeFileFinderClean",
                    "LargeFileFinderDone"
                };
            }
        }

        protected override string TypeSelectionPageName { get { return "LargeFileFinderFileTypeSelection"; } }
    }
}
