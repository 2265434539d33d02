// PrivacyPal's Core.CommonUtils helpers (missing from the first commit), written from their callers.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.Core.CommonUtils
{
    public static class GlobalDefinitions
    {
        public const string ProductRegKey = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\PrivacyPal";

        public static string ErrorReportsDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "PrivacyPal", "ErrorReports");

        /// <summary>Where reports are sent: the "SentryDsn" value under the product key; none when it is not set.</summary>
        public static string SentryDsn => Registry.GetValue(ProductRegKey, "SentryDsn", null) as string ?? string.Empty;
    }

    /// <summary>Values under a full key path such as "HKEY_LOCAL_MACHINE\Software\...".</summary>
    public static class RegistryHelper
    {
        public static byte[] ReadBinary(string key, string name) => Registry.GetValue(key, name, null) as byte[] ?? new byte[0];

        public static int ReadInteger(string key, string name, object defaultValue)
        {
            var value = Registry.GetValue(key, name, null) ?? defaultValue;
            int result;
            return value is int ? (int)value : int.TryParse(Convert.ToString(value), out result) ? result : 0;
        }

        public static void WriteBinary(string key, string name, byte[] value) => Registry.SetValue(key, name, value, RegistryValueKind.Binary);

        public static void WriteInteger(string key, string name, int value) => Registry.SetValue(key, name, value, RegistryValueKind.DWord);

        public static void WriteString(string key, string name, string value) => Registry.SetValue(key, name, value, RegistryValueKind.String);
    }

    public static partial class GlobalFunctions
    {
        public static string GetModuleDir() => Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? typeof(GlobalFunctions).Assembly.Location);

        public static int DetectCurrentUserSessionId() => Process.GetCurrentProcess().SessionId;

        /// <summary>Name of a predefined registry root handle (0x80000000 HKEY_CLASSES_ROOT ...).</summary>
        public static string KeyRootToString(uint root)
        {
            switch (root)
            {
                case 0x80000000: return "HKEY_CLASSES_ROOT";
                case 0x80000001: return "HKEY_CURRENT_USER";
                case 0x80000002: return "HKEY_LOCAL_MACHINE";
                case 0x80000003: return "HKEY_USERS";
                case 0x80000005: return "HKEY_CURRENT_CONFIG";
                default: return string.Empty;
            }
        }

        /// <summary>Writes the environment of this process's user as "name=value" lines to the session folder, one file per session.</summary>
        public static void WriteSessionFile()
        {
            var vars = Environment.GetEnvironmentVariables();
            var text = new StringBuilder();
            foreach (var name in vars.Keys)
                text.Append(name).Append('=').Append(vars[name]).AppendLine();
            File.WriteAllText(Path.Combine(UserModeHelper.FullSessionDir, DetectCurrentUserSessionId() + ".usp"), text.ToString());
        }
    }

    public static class TimestampHelper
    {
        public static DateTime UnixTimestampToDateTime(long unixTimestamp) => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimestamp);
    }

    public static class ApplicationCloser
    {
        /// <summary>Asks the process to close its main window; false when it has none or is still running after 5 s.</summary>
        public static bool GracefulClose(Process process)
        {
            try
            {
                return process.CloseMainWindow() && process.WaitForExit(5000);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void ForceClose(Process process)
        {
            try
            {
                process.Kill();
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, "Cannot close " + process.ProcessName + ": " + ex.Message);
            }
        }
    }

    /// <summary>Error reports saved as text files in the product's report folder, sent later by the error reporter.</summary>
    public class ErrorReport
    {
        private readonly string _product;

        public ErrorReport(string product)
        {
            _product = product;
        }

        /// <summary>details: Base64 of UTF-8 text.</summary>
        public void Save(string identifier, string details)
        {
            Directory.CreateDirectory(GlobalDefinitions.ErrorReportsDir);
            var text = "Product: " + _product + "\r\nDate/time: " + DateTime.UtcNow.ToString("yyyy-MM-dd, HH:mm:ss") + "\r\nIdentifier: " + identifier + "\r\n\r\n" +
                       Encoding.UTF8.GetString(Convert.FromBase64String(details));
            File.WriteAllText(Path.Combine(GlobalDefinitions.ErrorReportsDir, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-") + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt"), text);
        }

        /// <summary>Starts the error reporter next to this program on the saved reports; false without a DSN or reporter.</summary>
        public bool SendAll(string dsn)
        {
            var reporter = Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.Optimizer.Common.ErrorReporter.exe");
            if (string.IsNullOrEmpty(dsn) || !File.Exists(reporter))
                return false;
            Process.Start(reporter, "\"" + GlobalDefinitions.ErrorReportsDir + "\" " + dsn);
            return true;
        }
    }
}
