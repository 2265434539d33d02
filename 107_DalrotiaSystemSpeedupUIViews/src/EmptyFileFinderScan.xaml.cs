/*
 * An empty subclass of ProgressPage for the empty-file scan screen.
 */
using Dalrotia.SystemSpeedup.UI.Views.User_Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public class EmptyFileFinderScan : ProgressPage
    {
        public EmptyFileFinderScan()
        {
            
        }
    }
}
