/*
 * Message about optimization, with an in-progress flag that defaults to false.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class QueryOptimizationMessage
    {
        public QueryOptimizationMessage()
        {
            InProgress = false;
        }
        public bool InProgress { get; set; }
    }
}
