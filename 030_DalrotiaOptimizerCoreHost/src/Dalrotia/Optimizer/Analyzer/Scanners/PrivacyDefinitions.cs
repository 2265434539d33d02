/*
 * Defines the browser cache, cookie and local-storage folders counted as privacy data, and a
 * scanner that runs the junk file scanner over them. The rules are built once, when
 * PrivacyDefinitions is first used, through the same JunkSearchRule constructor. Per-user
 * expansion from UsersDirs therefore happens then, while "*" folder segments are expanded later,
 * at scan time. PrivacyScanner.CalculateJunk hands these rules and its Log delegate to a new
 * JunkScanner and returns that scanner's result and totals.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    /// <summary>
    /// Holds only static data. GroupIndex values run from 1 to 8: the first block uses 1 for the
    /// per-package folders and 2 for the rest, and each later block uses one value.
    /// </summary>
    public static class PrivacyDefinitions
    {
        /// <summary>
        /// Every rule searches recursively with "*" except the cookies rule, which matches "*.txt"
        /// directly in that folder. The fifth rule becomes empty when the INetCache\IE folder lies
        /// under the InternetCache folder plus a backslash, for example
        /// "C:\Users\x\AppData\Local\Microsoft\Windows\INetCache\IE" under "...\INetCache". Its
        /// files are then counted once, by the recursive InternetCache rule above it, and the empty
        /// path is logged and skipped by Scan. Segments written as "\*\" are expanded by
        /// JunkScanner.ExpandWildCards at scan time.
        /// </summary>
        public static List<JunkSearchRule> Rules = new List<JunkSearchRule>
        {
            //IE
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\*\AC\INetCache", "*", true, 1),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\*\AC\INetCookies", "*", true, 1),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\*\AC\INetHistory", "*", true, 1),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*", true, 2),
            new JunkSearchRule((Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\INetCache\IE").StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\", StringComparison.OrdinalIgnoreCase) ? string.Empty : @"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\INetCache\IE", "*", true, 2),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), "*.txt", false, 2),
            // Firefox
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mozilla\Firefox\Profiles\*\cache2", "*", true, 3),
            // Chrome
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\User Data\Default\Cache", "*", true, 4),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\User Data\Default\Application Cache", "*", true, 4),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\User Data\Default\Local Storage", "*", true, 4),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\User Data\Default\GPUCache", "*", true, 4),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\User Data\ShaderCache\GPUCache", "*", true, 4),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Google\Chrome\User Data\Default\Media Cache", "*", true, 4),

            // Opera
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Opera Software\Opera Stable\Cache", "*", true, 5),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Opera Software\Opera Stable\Application Cache", "*", true, 5),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Opera Software\Opera Stable\Local Storage", "*", true, 5),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Opera Software\Opera Stable\GPUCache", "*", true, 5),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Google\Chrome\User Data\ShaderCache\GPUCache", "*", true, 5),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Opera Software\Opera Stable\Media Cache", "*", true, 5),

            // Chromium
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Chromium\User Data\Default\Cache", "*", true, 6),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Chromium\User Data\Default\Application Cache", "*", true, 6),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Chromium\User Data\Default\Local Storage", "*", true, 6),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Chromium\User Data\Default\GPUCache", "*", true, 6),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Chromium\User Data\ShaderCache\GPUCache", "*", true, 6),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Chromium\User Data\Default\Media Cache", "*", true, 6),

            // Safari
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Apple Computer\Safari\LocalStorage", "*", true, 7),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\Safari\Cookies", "*", true, 7),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\WebKit2WebProcess\Cookies", "*", true, 7),

            // Vivaldi
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vivaldi\User Data\Default\Cache", "*", true ,8),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vivaldi\User Data\Default\Application Cache", "*", true, 8),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vivaldi\User Data\Default\Local Storage", "*", true, 8),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vivaldi\User Data\Default\GPUCache", "*", true, 8),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vivaldi\User Data\ShaderCache\GPUCache", "*", true, 8),
            new JunkSearchRule(@"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Vivaldi\User Data\Default\Media Cache", "*", true, 8),
        };

    }

    /// <summary>
    /// Runs the privacy rules through the ordinary junk scanner instead of scanning on its own.
    /// </summary>
    public class PrivacyScanner : ScannerBase
    {
        public bool CalculateJunk(ref long numberOfFiles, ref long size)
        {
            // A fresh scanner per call gives each call its own totals and busy flag, so
            // overlapping calls on one PrivacyScanner are not refused. Log is read at this moment,
            // so setting it later doesn't affect a scan already started.
            var scanner = new JunkScanner() { Log = Log, Rules = PrivacyDefinitions.Rules };

            // Returns true unless PrivacyDefinitions.Rules has been set to null, because a newly
            // built JunkScanner is never busy. The totals land in the ref arguments.
            return scanner.CalculateJunk(ref numberOfFiles, ref size);
        }
    }

}
