/*
 * Three messages show a scanning display with a title, stop it, and update its count of found
 * items.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class BootOptimizerShowScanningMessage
    {
        public string Title { get; set; }
    }

    public class BootOptimizerStopScanningMessage
    {

    }

    public class BootOptimizerUpdateScanningMessage
    {
        public int ItemsFound { get; set; }
    }
}
