// Small helpers the first commit's engine calls but does not declare.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs eagerly over the whole sequence; an exception from the action stops it at that
        /// item.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// Lazy: items are filtered only as the result is enumerated.
        /// </summary>
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> items) where T : class => items.Where(item => item != null);

        /// <summary>
        /// Returns the same reference, so it can be used inline in an assignment; paramName only
        /// names the argument in the exception.
        /// </summary>
        public static T NotNull<T>(this T value, string paramName) where T : class => value ?? throw new ArgumentNullException(paramName);
    }

    public static class TimeSpanUtils
    {
        public static TimeSpan Min(TimeSpan first, TimeSpan second) => first < second ? first : second;
    }

    public static class EnvironmentExtensions
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr process, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// True only for a 32-bit process on 64-bit Windows, judged from runtime flags without a
        /// native call.
        /// </summary>
        public static bool IsCurrentProcessWoW64 => Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;

        /// <summary>
        /// On a 32-bit OS it returns false without calling IsWow64Process, and a failed native call
        /// also gives false.
        /// </summary>
        public static bool IsProcessWow64(IntPtr processHandle) =>
            Environment.Is64BitOperatingSystem && IsWow64Process(processHandle, out var wow64) && wow64;
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
    public class UninstallTask : TaskBase
    {
        /// <summary>
        /// The average uninstall duration reaches TaskBase as whole milliseconds, its fraction cut
        /// off by the cast; package and its UninstallInfo must be non-null.
        /// </summary>
        public UninstallTask(IClock clock, ApplicationPackageInfo package)
            : base(clock, package.PackageId, (long)package.UninstallInfo.AverageDuration.TotalMilliseconds, package.UninstallInfo.Timeout)
        {
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
    /// <summary>Calls WinVerifyTrust (loaded by the caller) for one file with the generic Authenticode policy.</summary>
    internal static class WinVerifyTrustNativeMethods
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// WtdCacheOnlyUrlRetrieval goes into ProvFlags only when preventOnlineCheck is set;
        /// otherwise ProvFlags stays 0.
        /// </summary>
        private const uint WtdUiNone = 2, WtdChoiceFile = 1, WtdCacheOnlyUrlRetrieval = 0x1000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FileInfo
        {
            public uint Size;
            public string FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        /// <summary>
        /// Marshalled sequentially, so field order and widths must match the native layout exactly;
        /// reordering or dropping a field shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TrustData
        {
            public uint Size;
            public IntPtr PolicyCallbackData, SipClientData;
            public uint UiChoice, RevocationChecks, UnionChoice;
            public IntPtr File;
            public uint StateAction;
            public IntPtr StateData, UrlReference;
            public uint ProvFlags, UiContext;
        }

        /// <summary>
        /// Allocates three unmanaged blocks for the file info, the trust data and the action GUID,
        /// copies them in, calls the delegate with -1 as the window handle, and reads the last
        /// Win32 error at once.
        /// </summary>
        public static uint WinVerifyTrust(string file, WinVerifyTrustDelegate winVerifyTrust, out int lastWin32Error, bool preventOnlineCheck)
        {
            var fileInfo = new FileInfo { Size = (uint)Marshal.SizeOf<FileInfo>(), FilePath = file };
            var filePtr = Marshal.AllocHGlobal(Marshal.SizeOf<FileInfo>());
            var dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf<TrustData>());
            var guidPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Guid>());
            try
            {
                // false because the fresh blocks hold no earlier structure that would need freeing
                // first.
                Marshal.StructureToPtr(fileInfo, filePtr, false);
                Marshal.StructureToPtr(new TrustData
                {
                    Size = (uint)Marshal.SizeOf<TrustData>(), UiChoice = WtdUiNone, UnionChoice = WtdChoiceFile, File = filePtr,
                    ProvFlags = preventOnlineCheck ? WtdCacheOnlyUrlRetrieval : 0
                }, dataPtr, false);
                Marshal.StructureToPtr(GenericVerifyV2, guidPtr, false);
                var result = winVerifyTrust(new IntPtr(-1), guidPtr, dataPtr);
                // Read directly after the call, before other interop could overwrite it.
                lastWin32Error = Marshal.GetLastWin32Error();
                return result;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of FilePath that StructureToPtr
                // allocated, before its block is freed; TrustData and the GUID hold no strings, so
                // freeing their blocks is enough.
                Marshal.DestroyStructure<FileInfo>(filePtr);
                Marshal.FreeHGlobal(filePtr);
                Marshal.FreeHGlobal(dataPtr);
                Marshal.FreeHGlobal(guidPtr);
            }
        }
    }
}
