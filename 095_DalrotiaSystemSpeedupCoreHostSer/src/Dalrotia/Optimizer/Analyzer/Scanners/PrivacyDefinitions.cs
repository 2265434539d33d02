/*
 * Lists the folders whose contents the privacy scan counts: caches, cookies, history and local
 * storage of packaged apps and several browsers. JunkScanner reads these rules, expands each '*'
 * segment to every existing subfolder, and scans with the given file pattern. Every path is built
 * from Environment.GetFolderPath for the current user's local or roaming application data, the
 * internet cache or the cookies folder. A folder that does not exist on a machine yields no files.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
    /// <summary>
    /// The list is built once, when the class is first used, so its paths reflect the process's
    /// account and environment at that moment. PrivacyScanner passes this same list object to every
    /// JunkScanner it creates, so a change to the list affects all later privacy scans.
    /// </summary>
    public static class PrivacyDefinitions
    {
        /// <summary>
        /// Each rule takes a path, a file pattern, a recursion flag and a number shared within each
        /// block of related rules. Most rules match "*" recursively; the cookies rule takes only
        /// "*.txt" directly in its folder. The IE rule becomes an empty path when its folder lies
        /// inside the internet cache. Example: ...\Local\Microsoft\Windows\INetCache\IE under
        /// ...\Local\Microsoft\Windows\INetCache is already walked by the rule above, and
        /// JunkScanner skips empty paths. The trailing backslash in the prefix check keeps a
        /// sibling such as INetCacheX from matching.
        /// </summary>
        public static List<JunkSearchRule> Rules = new List<JunkSearchRule>
        {
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\*\AC\INetCache",
                "*", true, 1),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\*\AC\INetCookies",
                "*", true, 1),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\*\AC\INetHistory",
                "*", true, 1),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
                "*", true, 2),
            // Empty (no folder) where the internet cache above already holds the IE folder.
            new JunkSearchRule(
                (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\INetCache\IE")
                    .StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\", StringComparison.OrdinalIgnoreCase)
                    ? string.Empty
                    : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\INetCache\IE",
                "*", true, 2),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), "*.txt",
                false, 2),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Mozilla\Firefox\Profiles\*\cache2", "*", true, 3),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Google\Chrome\User Data\Default\Cache", "*", true, 4),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Google\Chrome\User Data\Default\Application Cache", "*", true, 4),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Google\Chrome\User Data\Default\Local Storage", "*", true, 4),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Google\Chrome\User Data\Default\GPUCache", "*", true, 4),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Google\Chrome\User Data\ShaderCache\GPUCache", "*", true, 4),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Google\Chrome\User Data\Default\Media Cache", "*", true, 4),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Opera Software\Opera Stable\Cache", "*", true, 5),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Opera Software\Opera Stable\Application Cache", "*", true, 5),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                @"\Opera Software\Opera Stable\Local Storage", "*", true, 5),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                @"\Opera Software\Opera Stable\GPUCache", "*", true, 5),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                @"\Google\Chrome\User Data\ShaderCache\GPUCache", "*", true, 5),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Opera Software\Opera Stable\Media Cache", "*", true, 5),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Chromium\User Data\Default\Cache", "*", true, 6),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Chromium\User Data\Default\Application Cache", "*", true, 6),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Chromium\User Data\Default\Local Storage", "*", true, 6),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Chromium\User Data\Default\GPUCache", "*", true, 6),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Chromium\User Data\ShaderCache\GPUCache", "*", true, 6),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Chromium\User Data\Default\Media Cache", "*", true, 6),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Apple Computer\Safari\LocalStorage", "*", true, 7),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                @"\Apple Computer\Safari\Cookies", "*", true, 7),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                @"\Apple Computer\WebKit2WebProcess\Cookies", "*", true, 7),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Vivaldi\User Data\Default\Cache", "*", true, 8),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Vivaldi\User Data\Default\Application Cache", "*", true, 8),
            new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Vivaldi\User Data\Default\Local Storage", "*", true, 8),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Vivaldi\User Data\Default\GPUCache", "*", true, 8),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Vivaldi\User Data\ShaderCache\GPUCache", "*", true, 8),
                new JunkSearchRule(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\Vivaldi\User Data\Default\Media Cache", "*", true, 8)
        };
    }
}
