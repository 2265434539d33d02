using System;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{

    /// <summary>
    /// Scanner's event arguments for ItemFoundEvent
    /// </summary>
    public class ScannerOnItemFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Registry or file location of the found item.
        /// </summary>
        public string Location { get; set; }
    }
}
