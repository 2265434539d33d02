/*
 * Configures the duplicate finder wizard: it names the wizard, lists its page keys in display
 * order from folder selection to done, and names the file type selection page for the shared base.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DuplicateFinderMainViewModel : FileFinderMainViewModel
    {
        public DuplicateFinderMainViewModel() : base()
        {
            Name = "DuplicateFinder";
        }

        protected override List<string> _pagesInOrder => new List<string> { 
            "DuplicateFinderFolderSelection",
            "DuplicateFinderFileTypeSelection",
            "DuplicateFinderScan",
            "DuplicateFinderResults",
            "DuplicateFinderClean",
            "DuplicateFinderDone" };

        protected override string TypeSelectionPageName => "DuplicateFinderFileTypeSelection";
    }
}
