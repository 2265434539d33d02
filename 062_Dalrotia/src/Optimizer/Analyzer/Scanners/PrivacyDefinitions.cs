using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Optimizer.Analyzer.Scanners
{
	/// <summary>
	/// Class that holds all privacy definitions
	/// </summary>
	public static class PrivacyDefinitions
	{
		/// <summary>
		/// The list of <see cref="JunkSearchRule"/> (all definitions) 
		/// </summary>
        public static List<JunkSearchRule> Rules = new List<JunkSearchRule>
        {
            //
            // Windows cache (includes cache from all installed IE versions)
            //
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Packages\*\AC\INetCache",
                               "*", true, 1),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Packages\*\AC\INetCookies",
                               "*", true, 1),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Packages\*\AC\INetHistory",
                               "*", true, 1),

            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
                               "*", true, 2),
            new JunkSearchRule((Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\INetCache\IE")
                               .StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\", StringComparison.OrdinalIgnoreCase)
                               ? string.Empty
                               : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)  +
                               @"\Microsoft\Windows\INetCache\IE",
                               "*", true, 2),
            //
            // InetCookies
            //

            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.Cookies) ?? "", "*.txt", false, 2),

            //
            // Firefox cache
            //
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Mozilla\Firefox\Profiles\*\cache2",
                               "*", true, 3),

            //
            // Google Chrome Cache
            //
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Google\Chrome\User Data\Default\Cache",
                               "*", true, 4),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Google\Chrome\User Data\Default\Application Cache",
                               "*", true, 4),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Google\Chrome\User Data\Default\Local Storage",
                               "*", true, 4),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Google\Chrome\User Data\Default\GPUCache",
                               "*", true, 4),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Google\Chrome\User Data\ShaderCache\GPUCache",
                               "*", true, 4),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Google\Chrome\User Data\Default\Media Cache",
                               "*", true, 4),

            //
            // Opera
            //
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Opera Software\Opera Stable\Cache",
                               "*", true, 5),
            //
            // Appcache
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Opera Software\Opera Stable\Application Cache",
                               "*", true, 5),
            //
            // Webstorage
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                               @"\Opera Software\Opera Stable\Local Storage",
                               "*", true, 5),
            //
            // GpuCache
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                               @"\Opera Software\Opera Stable\GPUCache",
                               "*", true, 5),
            //
            // ShaderCache
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                               @"\Google\Chrome\User Data\ShaderCache\GPUCache",
                               "*", true, 5),
            //
            // MediaCache
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Opera Software\Opera Stable\Media Cache",
                               "*", true, 5),

            //
            // Chromium Cache
            //
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Chromium\User Data\Default\Cache",
                               "*", true, 6),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Chromium\User Data\Default\Application Cache",
                               "*", true, 6),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Chromium\User Data\Default\Local Storage",
                               "*", true, 6),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Chromium\User Data\Default\GPUCache",
                               "*", true, 6),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Chromium\User Data\ShaderCache\GPUCache",
                               "*", true, 6),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Chromium\User Data\Default\Media Cache",
                               "*", true, 6),

            //
            // Safari Cache and Cookies
            //
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Apple Computer\Safari\LocalStorage",
                               "*", true, 7),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                               @"\Apple Computer\Safari\Cookies",
                               "*", true, 7),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                               @"\Apple Computer\WebKit2WebProcess\Cookies",
                               "*", true, 7),

            //
            // Vivaldi Cache
            //
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Vivaldi\User Data\Default\Cache",
                               "*", true, 8),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Vivaldi\User Data\Default\Application Cache",
                               "*", true, 8),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Vivaldi\User Data\Default\Local Storage",
                               "*", true, 8),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Vivaldi\User Data\Default\GPUCache",
                               "*", true, 8),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Vivaldi\User Data\ShaderCache\GPUCache",
                               "*", true, 8),
            new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                               @"\Vivaldi\User Data\Default\Media Cache",
                               "*", true, 8)
        };
	}
}
