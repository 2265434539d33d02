/*
 * Owns an unmanaged buffer sized for one ST_ScanResult, which the native scanner writes into, plus
 * the result handle the scanner returns. After the scan, SetScannerInfo records the scanner and
 * handle, and ToMarshaledScanResult copies the struct out. Dispose then frees the handle through
 * the scanner, followed by the buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch
{
    internal sealed class ScanResultMarshaler : IDisposable
    {
        readonly IntPtr _scanResultLoc;
        IDocBasedScanner _scanner;
        IntPtr _scanResultHandle;

        ScanResultMarshaler(IntPtr scanResultLoc)
        {
            _scanResultLoc = scanResultLoc;
        }

        internal IntPtr ScanResultLoc
        {
            get { return _scanResultLoc; }
        }

        public void Dispose()
        {
            // Skipped when no handle was recorded, for example when the scan returned a zero
            // handle.
            if (_scanResultHandle != IntPtr.Zero)
            {
                _scanner?.FreeScanResult(_scanResultHandle);
                _scanResultHandle = IntPtr.Zero;
            }

            Marshal.FreeHGlobal(_scanResultLoc);
        }

        internal static ScanResultMarshaler Create()
        {
            return new ScanResultMarshaler(Marshal.AllocHGlobal((IntPtr) Marshal.SizeOf(typeof(ST_ScanResult))));
        }

        internal ST_ScanResult ToMarshaledScanResult()
        {
            return (ST_ScanResult) Marshal.PtrToStructure(_scanResultLoc, typeof(ST_ScanResult));
        }

        internal void SetScannerInfo(IDocBasedScanner scanner, IntPtr scanResultHandle)
        {
            _scanner = scanner;
            _scanResultHandle = scanResultHandle;
        }
    }
}
