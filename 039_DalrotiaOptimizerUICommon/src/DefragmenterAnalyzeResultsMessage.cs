/*
 * Defragmentation analysis results as a list of drives, each with its drive letter and
 * fragmentation value.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.UI.Common
{
    public class DefragmenterAnalyzeResultsMessageDrive
    {
        public char Letter { get; set; }
        public float Fragmentation { get; set; }
    }

    public class DefragmenterAnalyzeResultsMessage
    {
        public List<DefragmenterAnalyzeResultsMessageDrive> Drives { get; set; }
    }
}
