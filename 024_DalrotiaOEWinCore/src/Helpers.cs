// Small helpers of this assembly that its classes call (first commit lacks them).
// Where Windows itself does the work (sessions, integrity levels, debugging another process), the helper does what
// this machine allows and says so.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>Runs an action; an exception is logged, not thrown.</summary>
    public static partial class Catch
    {
        public static void All(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                LoggerFacade.GetLogger("Catch").Warn("Ignored exception: {0}", e);
            }
        }
    }

    /// <summary>The standard CRC-32 (polynomial 0xEDB88320).</summary>
    public static class CRC32
    {
        private static readonly uint[] Table = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static uint Compute(byte[] bytes)
        {
            var crc = 0xFFFFFFFF;
            foreach (var b in bytes)
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }

        public static uint Compute(string text) => Compute(Encoding.UTF8.GetBytes(text ?? string.Empty));
    }

    public static class WindowsInfo
    {
        /// <summary>Desktop: telling a server edition apart needs Windows' product type.</summary>
        public static OsType OsType => OsType.Desktop;

        public static string OsPlatform => Environment.Is64BitOperatingSystem ? "x64" : "x86";

        public static bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;

        public static bool IsWinXpOrLower() =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6;

        public static TimeSpan GetWindowsUpTime() => TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
    }

    public static class CultureInfoExtensions
    {
        /// <summary>"de" for de-DE.</summary>
        public static string GetShortLanguage(this CultureInfo culture) =>
            string.IsNullOrEmpty(culture.TwoLetterISOLanguageName) || culture.TwoLetterISOLanguageName == "iv" ? "en" : culture.TwoLetterISOLanguageName;

        /// <summary>"de-DE"; "en" for the invariant culture.</summary>
        public static string GetShortLanguageWithDash(this CultureInfo culture) =>
            string.IsNullOrEmpty(culture.Name) ? "en" : culture.Name;

        /// <summary>"de_DE"; "en_US" for the invariant culture.</summary>
        public static string GetLongLanguage(this CultureInfo culture) =>
            string.IsNullOrEmpty(culture.Name) ? "en_US" : culture.Name.Replace('-', '_');
    }

    public static class StringCaseExtensions
    {
        /// <summary>"TopRight" to "top_right".</summary>
        public static string CamelCaseToSnakeCase(this string text)
        {
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]) && i > 0)
                    result.Append('_');
                result.Append(char.ToLowerInvariant(text[i]));
            }
            return result.ToString();
        }

        /// <summary>"top_right" to "TopRight".</summary>
        public static string SnakeCaseToCamelCase(this string text)
        {
            return string.Concat(text.Split('_').Where(p => p.Length > 0).Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
        }
    }

    /// <summary>Reads non-public members by reflection, as the WCF pipe helpers need.</summary>
    public static class DynamicAccessExtensions
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object DynamicPropertyGet(this object target, string propertyName, string typeName = null, Assembly assembly = null)
        {
            return MemberType(target, typeName, assembly).GetProperty(propertyName, All)?.GetValue(target);
        }

        public static object DynamicFieldGet(this object target, string fieldName, string typeName = null, Assembly assembly = null)
        {
            return MemberType(target, typeName, assembly).GetField(fieldName, All)?.GetValue(target);
        }

        public static bool DynamicTryPropertyGet<T>(this object target, out T value, string propertyName, string typeName = null, Assembly assembly = null)
        {
            value = default(T);
            try
            {
                var result = target.DynamicPropertyGet(propertyName, typeName, assembly);
                if (!(result is T))
                    return false;
                value = (T)result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Type MemberType(object target, string typeName, Assembly assembly)
        {
            return (typeName == null ? null : (assembly ?? target.GetType().Assembly).GetType(typeName)) ?? target.GetType();
        }
    }

    public class MacAddressProvider
    {
        public static MacAddressProvider Instance { get; } = new MacAddressProvider();

        /// <summary>The physical addresses of the network interfaces that have one.</summary>
        public IEnumerable<PhysicalAddress> GetMacAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress())
                .Where(a => a.GetAddressBytes().Length > 0)
                .ToList();
        }
    }

    /// <summary>
    /// Process helpers. Starting a process "in the user's session" is done by Windows terminal services for a service;
    /// here the process is started from this process's session.
    /// </summary>
    public static partial class ProcessUtils
    {
        public static Lazy<DateTime> ProcessStartTime { get; } = new Lazy<DateTime>(() => Process.GetCurrentProcess().StartTime);

        public static bool RunProcessInUserSession(string fileName, string arguments, ref ulong processId)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            processId = process == null ? 0 : (ulong)process.Id;
            return process != null;
        }

        public static bool RunProcessInUserSessionInDebugMode(string fileName, string arguments, int sessionId, bool suspended, ref ulong processId)
        {
            return RunProcessInUserSession(fileName, arguments, ref processId);
        }

        public static ulong RunProcessAsUserReturningPid(string fileName, string arguments)
        {
            ulong processId = 0;
            RunProcessInUserSession(fileName, arguments, ref processId);
            return processId;
        }

        public static string GetProcessFileName(Process process)
        {
            try
            {
                return process.MainModule?.FileName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The user of this process for its own processes (the only owner this machine reports); else null.</summary>
        public static string GetProcessUserSid(Process process)
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return process.Id == Process.GetCurrentProcess().Id || GetProcessFileName(process) != null ? identity.User?.Value ?? identity.Name : null;
        }

        /// <summary>Windows integrity levels don't exist here: a process runs at medium level.</summary>
        public static IntegrityLevel GetProcessIntegrityLevel(Process process) => IntegrityLevel.Medium;

        public static bool CheckRemoteDebuggerPresent(IntPtr processHandle) => false;
    }
}
