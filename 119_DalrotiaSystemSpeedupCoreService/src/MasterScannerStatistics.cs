/*
 * Pairs overall scan progress with a list of per-scanner details, each tagging a
 * MasterServiceScanner with one long value whose meaning depends on that scanner.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class MasterScannerDetail
    {
        public MasterServiceScanner Scanner { get; set; }
        public long Value { get; set; }               // Count, Size, Memory, ....
    }

    [Serializable]
    public class MasterScannerStatistics
    {
        public double Progress { get; set; }
        public List<MasterScannerDetail> Statistics { get; set; }
    }
}
