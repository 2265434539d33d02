/*
 * Empty event arguments with no fields or state of their own.
 */
namespace Dalrotia.SystemSpeedup.Analyzer.Scanners 
{
    using System;

    public class ScannerOnItemFoundEventArgs : EventArgs 
    {
        public ScannerOnItemFoundEventArgs() 
        {
        }
    }
}
