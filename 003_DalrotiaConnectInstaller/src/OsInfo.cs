/*
 * Reads machine facts by running command-line tools and parsing what they print, falling back to
 * file or runtime values when a tool fails. Run is the single way every tool is called: it returns
 * the trimmed output on exit code 0 and null otherwise, and the callers turn null into a fallback.
 * The hardware UUID is looked up once and cached in a static field; both public id forms are
 * derived from that cached value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// Facts about this Mac, read with the system tools (ioreg, sysctl, sw_vers). Where a tool is
    /// missing, the machine id file and the runtime's values are used.
    /// </summary>
    public static class OsInfo
    {
        /// <summary>
        /// Cache for PlatformUuid, filled on first read. PlatformUUID32Characters turns a
        /// 36-character dashed UUID into 32 lower-case characters.
        /// </summary>
        private static string platformUuid;

        /// <summary>The hardware UUID without dashes, lower case.</summary>
        public static string PlatformUUID32Characters => PlatformUuid.Replace("-", string.Empty).ToLowerInvariant();

        /// <summary>SHA-1 of the hardware UUID as 40 hex characters.</summary>
        public static string PlatformUUID40Characters
        {
            get
            {
                // Hashes the cached UUID exactly as read, dashes and case included, so the
                // 40-character id does not equal a hash of the 32-character form. The 20 SHA-1
                // bytes become 40 lower-case hex characters.
                using (var sha1 = SHA1.Create())
                    return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(PlatformUuid)).Select(b => b.ToString("x2")));
            }
        }

        public static string ComputerName => Environment.MachineName;

        /// <summary>
        /// Empty string, never null, when sysctl fails.
        /// </summary>
        public static string MarketingModel => Run("sysctl", "-n hw.model") ?? string.Empty;

        /// <summary>
        /// Version.TryParse needs at least major and minor: "13.4.1" parses to 13.4.1, but a bare
        /// "14" or an empty string fails and the runtime's OS version is used.
        /// </summary>
        public static Version OsVersion =>
            Version.TryParse(Run("sw_vers", "-productVersion") ?? string.Empty, out var version) ? version : Environment.OSVersion.Version;

        private static string PlatformUuid
        {
            get
            {
                // Filled only when still null, so the tools run at most once once a value is
                // stored.
                if (platformUuid == null)
                {
                    // Pulls the quoted value after "IOPlatformUUID" from the ioreg listing; an
                    // ioreg failure becomes an empty input, so the match just fails.
                    var match = Regex.Match(Run("ioreg", "-rd1 -c IOPlatformExpertDevice") ?? string.Empty, "\"IOPlatformUUID\" = \"([^\"]+)\"");
                    // Fallback order: the ioreg value, then the trimmed contents of
                    // /etc/machine-id, then the machine name.
                    platformUuid = match.Success ? match.Groups[1].Value
                        : File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                }
                return platformUuid;
            }
        }

        /// <summary>
        /// Returns the trimmed standard output, or null when the tool exits non-zero or cannot be
        /// started at all.
        /// </summary>
        private static string Run(string fileName, string arguments)
        {
            try
            {
                var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
                // Output is read to the end before waiting, so a tool that fills the pipe cannot
                // block while this process waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 ? output.Trim() : null;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A Win32Exception here means the program could not be started, for example when
                // the tool is not on this system.
                return null;
            }
        }
    }
}
