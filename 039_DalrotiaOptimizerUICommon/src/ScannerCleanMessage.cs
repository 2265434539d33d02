/*
 * Four scanner results messages: three empty signals for rebuilding, resetting scroll position and
 * cleaning, plus one reporting changed selection counts and sizes by category and subcategory.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class ScannerResultsRebuild
    {
    }

    public class ScannerResultsResetScrollPositionMessage
    {


    }

    public class ScannerResultsCleanMessage
    {
    }

    public class ScannerResultsUpdateSelectedMessage
    {
        public string Category;
        public string Subcategory;
        public long ChangedItems;
        public long ChangedSize;
    }
}
