/*
 * Message carrying the name of the view to show next.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class ActivateOnWatchMessage
    {
        public string NextView { get; set; }
    }
}
