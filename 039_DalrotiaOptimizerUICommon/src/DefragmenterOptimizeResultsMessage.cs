/*
 * Message listing drive letters as defragmenter optimization results.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.UI.Common
{
    public class DefragmenterOptimizeResultsMessage
    {
        public List<char> Drives { get; set; }
    }
}
