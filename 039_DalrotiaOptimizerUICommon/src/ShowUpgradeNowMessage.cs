/*
 * Messages for showing an upgrade prompt tagged by origin, and for starting defragmenter work:
 * analysis on a list of drive letters, or optimization on drives listed with their fragmentation.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.UI.Common
{
    public class ShowUpgradeNowMessage
    {
        public ShowUpgradeNowMessageOrigin Origin { get; set; }
    }

    public class StartDefragmenterAnalyzeMessage
    {
        public List<char> Drives { get; set; }
    }

    public class StartDefragmenterOptimizeMessageDrive
    {
        public char Letter { get; set; }
        public float Fragmentation { get; set; }
    }

    public class StartDefragmenterOptimizeMessage
    {
        public List<StartDefragmenterOptimizeMessageDrive> Drives { get; set; }
    }
}
