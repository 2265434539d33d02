/*
 * Empty message whose type alone signals resetting the boot optimizer results filter.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class BootOptimizerResultsResetFilterMessage
    {
    }
}
