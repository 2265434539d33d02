/*
 * Carries the location string of an item passed to NotifyItemFound.
 */
using System;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    public class ScannerOnItemFoundEventArgs : EventArgs
    {
        public string Location { get; set; }
    }
}
