/*
 * Configures the empty file finder wizard with its name, its six page keys in display order from
 * folder selection to done, and its file type selection page key.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class EmptyFileFinderMainViewModel : FileFinderMainViewModel
    {
        public EmptyFileFinderMainViewModel() : base()
        {
            Name = "EmptyFileFinder";
        }

        protected override string TypeSelectionPageName => "EmptyFileFinderFileTypeSelection";

        protected override List<string> _pagesInOrder => new List<string> { "EmptyFileFinderFolderSelection", "EmptyFileFinderFileTypeSelection", "EmptyFileFinderScan", "EmptyFileFinderResults", "EmptyFileFinderClean", "EmptyFileFinderDone" };
    }
}
