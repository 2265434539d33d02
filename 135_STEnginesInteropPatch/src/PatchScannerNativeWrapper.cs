/*
 * Wraps a native patch scanner COM object. A factory creates the object, initializes it from a
 * parameter object or a stream, and disposes it if initialization fails. Each scan maps the
 * caller's CancellationToken to a scan id and registers a callback that forwards cancellation to
 * the engine. It then runs the native scan into an unmanaged result buffer and converts that
 * buffer into a managed ScanResult. Nonzero codes from create, initialize, scan and cancel calls
 * become ScannerException carrying the code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using ST.Core.IO;

namespace ST.Engines.Interop.Patch
{
    internal sealed class PatchScannerNativeWrapper : IDisposable
    {
        /// <summary>
        /// Last scan id handed out. It is incremented before use, so ids start at 1 and 0 stays
        /// free for scans with no token.
        /// </summary>
        int _nextScanId;
        IDocBasedScanner _scanner;
        /// <summary>
        /// Kept so Dispose can unregister every callback added in AddOrFindScanId.
        /// </summary>
        readonly List<CancellationTokenRegistration> _ctRegistrations = new List<CancellationTokenRegistration>();
        /// <summary>
        /// Gives each distinct token one id and one registration; a token seen again reuses its id.
        /// </summary>
        readonly Dictionary<CancellationToken, int> _cancellationIdFromCancellationToken = new Dictionary<CancellationToken, int>();
        /// <summary>
        /// Static, so all wrapper instances share one lock; it serializes the lookup, increment and
        /// registration in AddOrFindScanId.
        /// </summary>
        static readonly SemaphoreSlim _scanSetupLock = new SemaphoreSlim(1);

        PatchScannerNativeWrapper()
        {
            Guid iid = NativeMethods.IID_IDocBasedScanner93;
            int createScannerResult = NativeMethods.CreateScanner(ref iid, out _scanner);
            if (createScannerResult != 0)
            {
                throw new ScannerException("Could not create the native scan engine", createScannerResult);
            }
        }

        /// <summary>
        /// If Initialize throws, the new wrapper is disposed so its COM object is released, and the
        /// original exception is rethrown unchanged.
        /// </summary>
        internal static PatchScannerNativeWrapper CreatePatchScannerNativeWrapper(ScanInitParameters initParameters)
        {
            PatchScannerNativeWrapper patchScannerNativeWrapper = new PatchScannerNativeWrapper();
            try
            {
                patchScannerNativeWrapper.Initialize(initParameters);
                return patchScannerNativeWrapper;
            }
            catch
            {
                patchScannerNativeWrapper.Dispose();
                throw;
            }
        }

        internal static PatchScannerNativeWrapper CreatePatchScannerNativeWrapper(System.IO.Stream initParams)
        {
            PatchScannerNativeWrapper patchScannerNativeWrapper = new PatchScannerNativeWrapper();
            try
            {
                patchScannerNativeWrapper.Initialize(initParams);
                return patchScannerNativeWrapper;
            }
            catch
            {
                patchScannerNativeWrapper.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Scan ids are removed first because that needs the native scanner, which is released
        /// right after.
        /// </summary>
        public void Dispose()
        {
            foreach (int scanId in _cancellationIdFromCancellationToken.Values)
            {
                _scanner.RemoveCancellation(scanId);
            }

            if (_scanner != null)
            {
                Marshal.ReleaseComObject(_scanner);
                _scanner = null;
            }

            foreach (CancellationTokenRegistration registration in _ctRegistrations)
            {
                registration.Dispose();
            }
        }

        /// <summary>
        /// Also runs from token registration callbacks; an exception thrown there surfaces from the
        /// CancellationTokenSource.Cancel call that fired it.
        /// </summary>
        internal void Cancel(int scanId)
        {
            int cancelResult = _scanner.Cancel(scanId);
            if (cancelResult != 0)
            {
                throw new ScannerException("Cancel scan failed", cancelResult);
            }
        }

        /// <summary>
        /// Example: the first call with token A gets id 1, a call with token B gets id 2, a later
        /// call with A reuses 1, and CancellationToken.None passes 0.
        /// </summary>
        internal unsafe ScanResult Scan(System.IO.Stream runParams, CancellationToken cancellationToken)
        {
            int scanId = AddOrFindScanId(cancellationToken);

            using (ScanResultMarshaler scanResultMarshaler = ScanResultMarshaler.Create())
            {
                IntPtr scanResultHandle;
                int scanResult = _scanner.Scan(new IStreamOnStream(runParams), scanId, scanResultMarshaler.ScanResultLoc, out scanResultHandle);
                // Recorded before the result check, so disposing the marshaler frees the native
                // result handle even when the scan fails.
                scanResultMarshaler.SetScannerInfo(_scanner, scanResultHandle);
                if (scanResult != 0)
                {
                    throw new ScannerException("Patch scan failed", scanResult);
                }

                // A token canceled during the scan throws OperationCanceledException even if the
                // engine returned success, so no result is returned for a canceled scan.
                cancellationToken.ThrowIfCancellationRequested();

                // The struct is copied out and converted inside the using block, before the buffer
                // and the result handle are freed.
                ST_ScanResult marshaledScanResult = scanResultMarshaler.ToMarshaledScanResult();
                return marshaledScanResult.ToScanResult();
            }
        }

        /// <summary>
        /// Same flow as the stream overload, but passes the address of a parameter struct. The
        /// holder given to Create is disposed only after the native call returns, so whatever
        /// Create put in it lasts through the scan.
        /// </summary>
        internal unsafe ScanResult Scan(ScanRunParameters runParameters, CancellationToken cancellationToken)
        {
            int scanId = AddOrFindScanId(cancellationToken);

            using (GCHandleHolder gcHandleHolder = new GCHandleHolder())
            {
                ST_ScanRunParams scanRunParams = ST_ScanRunParams.Create(gcHandleHolder, runParameters);
                using (ScanResultMarshaler scanResultMarshaler = ScanResultMarshaler.Create())
                {
                    IntPtr scanResultHandle;
                    int scanResult = _scanner.Scan((IntPtr) (&scanRunParams), scanId, scanResultMarshaler.ScanResultLoc, out scanResultHandle);
                    scanResultMarshaler.SetScannerInfo(_scanner, scanResultHandle);
                    if (scanResult != 0)
                    {
                        throw new ScannerException("Patch scan failed", scanResult);
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    ST_ScanResult marshaledScanResult = scanResultMarshaler.ToMarshaledScanResult();
                    return marshaledScanResult.ToScanResult();
                }
            }
        }

        /// <summary>
        /// Returns 0 for CancellationToken.None without taking the lock. Otherwise Wait throws
        /// OperationCanceledException if the token is already canceled.
        /// </summary>
        int AddOrFindScanId(CancellationToken cancellationToken)
        {
            if (cancellationToken == CancellationToken.None)
            {
                return 0;
            }

            _scanSetupLock.Wait(cancellationToken);
            int scanId;
            try
            {
                if (!_cancellationIdFromCancellationToken.TryGetValue(cancellationToken, out scanId))
                {
                    scanId = ++_nextScanId;
                    _cancellationIdFromCancellationToken[cancellationToken] = scanId;
                    CancellationTokenRegistration ctRegistration = cancellationToken.Register(() => Cancel(scanId));
                    _ctRegistrations.Add(ctRegistration);
                }
            }
            finally
            {
                // In a finally block: if Register runs the callback inline and Cancel throws, the
                // semaphore is still released.
                _scanSetupLock.Release();
            }

            return scanId;
        }

        /// <summary>
        /// The init struct is a stack local whose address is passed; the holder stays alive until
        /// Initialize returns.
        /// </summary>
        unsafe void Initialize(ScanInitParameters initParameters)
        {
            using (GCHandleHolder gcHandleHolder = new GCHandleHolder())
            {
                ST_ScanInitParams2 scanInitParams = ST_ScanInitParams2.Create(gcHandleHolder, initParameters);
                int initializeResult = _scanner.Initialize((IntPtr) (&scanInitParams));
                if (initializeResult != 0)
                {
                    throw new ScannerException("Could not initialize scanner", initializeResult);
                }
            }
        }

        void Initialize(System.IO.Stream initParams)
        {
            int initializeResult = _scanner.Initialize(new IStreamOnStream(initParams));
            if (initializeResult != 0)
            {
                throw new ScannerException("Could not initialize scanner", initializeResult);
            }
        }
    }
}
