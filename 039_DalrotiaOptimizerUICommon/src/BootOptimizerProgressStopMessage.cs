/*
 * Message that stops boot optimizer progress and flags whether it was cancelled.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class BootOptimizerProgressStopMessage
    {
        public bool Cancelled { get; set; }
    }
}
