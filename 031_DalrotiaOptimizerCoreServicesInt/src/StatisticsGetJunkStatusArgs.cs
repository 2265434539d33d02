/*
 * Asks for junk status by cleaned flag and filter, limited to the listed scanner names.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class StatisticsGetJunkStatusArgs : DefaultArgs
    {
        public bool Cleaned { get; set; }
        public StatisticsFilter Filter { get; set; }
        public List<string> ScannerNames { get; set; }
    }
}
