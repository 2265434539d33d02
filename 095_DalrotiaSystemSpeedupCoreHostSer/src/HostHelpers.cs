// Own host helpers the host files call and no first-commit SystemSpeedup file declares, written from their callers.
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>Lets a client on the host's pipes only if its executable carries Dalrotia's signature (same check on every pipe).</summary>
    public static class NamedPipeHelper
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);

        public static bool IsDalrotiaSignedClient(NamedPipeServerStream stream, bool mainPipe = false)
        {
            try
            {
                if (!GetNamedPipeClientProcessId(stream.SafePipeHandle.DangerousGetHandle(), out var pid))
                    return false;
                using (var process = Process.GetProcessById((int)pid))
                    return StartupAssemblyLoadVerifier.VerifyAssembly(process.MainModule.FileName);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.LogModuleHostService, "Pipe client check failed: " + ex.Message);
                return false;
            }
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>What the licence provider's fetch returns (LicenseProviderBackend.GetLicense* constants).</summary>
    public enum LicenseStoreBackendFetchResult { FetchResultNoLicenses = LicenseProviderBackend.GetLicenseNotFound }

    /// <summary>Layout versions of the licence store under MyA: V3 held only the serial; KeyReset marks a reset store.</summary>
    public enum VersionToken { V3 = 3, V4 = 4, KeyReset = 5 }
}

namespace SpeedupInterface
{
    /// <summary>Coclass interface of Speedup.dll's licence object.</summary>
    public interface License2 : ILicense2 { }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class SimpleNamedPipeClient
    {
        /// <summary>The launcher's pipe names: MasterKey names a key under HKLM whose value <paramref name="pipe"/> holds the name.</summary>
        public string GetPipeName(string pipe)
        {
            var keyLocation = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\X-AVCSD\Launcher", "MasterKey", "");
            return string.IsNullOrEmpty(keyLocation) ? "" : (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + keyLocation, pipe, "");
        }

        public bool IsPipeAvailable(string pipeName) => System.IO.File.Exists(@"\\.\pipe\" + pipeName);
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class LicenseFeatureExtensions
    {
        public static bool IsFeatureEnabled(this Core.Services.Interface.LicenseFeature feature, Microsoft.Practices.Unity.IUnityContainer container) =>
            ServiceHelper.IsFeatureEnabled(feature, container);
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>Solid-state drives, as Windows storage management (WMI MSFT_PhysicalDisk, MediaType 4) reports them; false where it can't tell.</summary>
    public static class DiskInfo
    {
        public static bool IsSSD(char driveLetter)
        {
            try
            {
                var scope = new System.Management.ManagementScope(@"\\.\root\Microsoft\Windows\Storage");
                var partition = new System.Management.ManagementObjectSearcher(scope, new System.Management.ObjectQuery("SELECT DiskNumber FROM MSFT_Partition WHERE DriveLetter='" + driveLetter + "'")).Get();
                foreach (System.Management.ManagementObject p in partition)
                    foreach (System.Management.ManagementObject d in new System.Management.ManagementObjectSearcher(scope, new System.Management.ObjectQuery("SELECT MediaType FROM MSFT_PhysicalDisk WHERE DeviceId='" + p["DiskNumber"] + "'")).Get())
                        return Convert.ToInt32(d["MediaType"]) == 4;
            }
            catch (Exception) { }
            return false;
        }

        public static System.Collections.Generic.IEnumerable<char> SelectUniqueSSDDrives(System.Collections.Generic.IEnumerable<string> paths) =>
            System.Linq.Enumerable.Where(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Where(paths, p => p != null && p.Length > 1 && p[1] == ':'), p => char.ToUpperInvariant(p[0]))), IsSSD);
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class RepairService
    {
        /// <summary>The log module the repair service writes to.</summary>
        private const Dalrotia.SystemSpeedup.Core.Common.Library.LogModule LogModules = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule.Repair;
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Runs the device optimization worker (123) beside the host with the scanner/cleaner command as its arguments:
    /// progress lines arrive on its standard output, "cancel" goes to its standard input.
    /// </summary>
    public class DeviceOptimizationBackend : Dalrotia.SystemSpeedup.Core.Host.Interfaces.IDeviceOptimizationBackend
    {
        public const string WorkerExe = "Dalrotia.SystemSpeedup.Core.DeviceOptimization.exe";
        private Process _process;

        public event EventHandler ProcessExited;
        public event DataReceivedEventHandler ProcessOnOutputDataReceived;

        public void StartProcessAndWait(string parameters)
        {
            var info = new ProcessStartInfo(System.IO.Path.Combine(Dalrotia.SystemSpeedup.Core.Common.Library.GlobalFunctions.GetModuleDir(), WorkerExe), parameters)
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using (_process = new Process { StartInfo = info, EnableRaisingEvents = true })
            {
                _process.OutputDataReceived += (s, e) => ProcessOnOutputDataReceived?.Invoke(s, e);
                _process.Exited += (s, e) => ProcessExited?.Invoke(this, e);
                _process.Start();
                _process.BeginOutputReadLine();
                _process.WaitForExit();
            }
            _process = null;
        }

        public void WriteToStandardInput(string msg) => _process?.StandardInput.WriteLine(msg);

        public void WriteToConsoleOut(string msg) => Console.Out.WriteLine(msg);

        public void TerminateProcess()
        {
            try { _process?.Kill(); }
            catch (InvalidOperationException) { }
        }
    }
}
