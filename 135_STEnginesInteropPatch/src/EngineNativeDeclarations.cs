// Stand-in declarations of the outside ST patch engine's native side, written from how PatchScannerNativeWrapper uses them:
// its CreateScanner export and the scan/init parameter structs it reads. The engine DLL is not in the repo: on a host
// without it, CreateScanner answers the HRESULT of the failed load, which the wrapper reports as a ScannerException.
// They sit here, not in stubs/ST.Core, because they take this assembly's internal scanner interface and parameter classes.
using System;
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch
{
    internal static class NativeMethods
    {
        internal static readonly Guid IID_IDocBasedScanner93 = typeof(IDocBasedScanner).GUID;

        [DllImport("STPatchEngine.dll", EntryPoint = "CreateScanner")]
        static extern int CreateScannerExport(ref Guid iid, [MarshalAs(UnmanagedType.Interface)] out IDocBasedScanner scanner);

        internal static int CreateScanner(ref Guid iid, out IDocBasedScanner scanner)
        {
            try
            {
                return CreateScannerExport(ref iid, out scanner);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                scanner = null;
                return Marshal.GetHRForException(e);
            }
        }
    }

    /// <summary>Init settings as the engine reads them: strings as pinned UTF-16 pointers.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ST_ScanInitParams2
    {
        public IntPtr PatchCatalogPath, LicenseFilePath, LicensingPassword, TraceLogPath;
        public int TraceEnabled, LowerPriorityClass, CustomScanBuildWarningsAsErrors, CustomScanSpecificationPathCount;

        internal static ST_ScanInitParams2 Create(GCHandleHolder holder, ScanInitParameters p) => new ST_ScanInitParams2
        {
            PatchCatalogPath = holder.Pin(p.STPatchCatalogPath), LicenseFilePath = holder.Pin(p.LicenseFilePath),
            LicensingPassword = holder.Pin(p.LicensingPassword), TraceLogPath = holder.Pin(p.TraceLogPath),
            TraceEnabled = p.TraceEnabled ? 1 : 0, LowerPriorityClass = p.LowerPriorityClass ? 1 : 0,
            CustomScanBuildWarningsAsErrors = p.CustomScanBuildWarningsAsErrors ? 1 : 0, CustomScanSpecificationPathCount = p.CustomScanSpecificationPaths.Count
        };
    }

    /// <summary>Run settings as the engine reads them; the completion token's bytes are pinned.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ST_ScanRunParams
    {
        public IntPtr SecurityIdentifier, CompletionToken;
        public int CompletionTokenLength, NumberOfThreads, PingDelay, ScanResultFormat, PatchInstallStateFilter, ScanItemsFilter,
            TypeOfTargetMachinesToScan, DiagnosticTraceFilter, AddLocalhostIfNoMachines, ReportReplacedPatches, UseBrowseOnly;

        internal static ST_ScanRunParams Create(GCHandleHolder holder, ScanRunParameters p)
        {
            var token = p.CompletionToken?.GetValue();
            return new ST_ScanRunParams
            {
                SecurityIdentifier = holder.Pin(p.SecurityIdentifier), CompletionToken = holder.Pin(token), CompletionTokenLength = token?.Length ?? 0,
                NumberOfThreads = p.NumberOfThreads, PingDelay = p.PingDelay, ScanResultFormat = (int)p.ScanResultFormat,
                PatchInstallStateFilter = (int)p.PatchInstallStateFilter, ScanItemsFilter = (int)p.ScanItemsFilter,
                TypeOfTargetMachinesToScan = (int)p.TypeOfTargetMachinesToScan, DiagnosticTraceFilter = (int)p.DiagnosticTraceFilter,
                AddLocalhostIfNoMachines = p.AddLocalhostIfNoMachines ? 1 : 0, ReportReplacedPatches = p.ReportReplacedPatches ? 1 : 0, UseBrowseOnly = p.UseBrowseOnly ? 1 : 0
            };
        }
    }
}
