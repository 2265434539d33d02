/*
 * Builds a static list of junk rules, each a folder, a file pattern and a subfolder flag.
 * GetFolderPath casts an enum member to int, calls shell32's SHGetFolderPath and returns the path
 * it wrote. Each rule appends a subpath as plain text and hands the result to JunkSearchRule,
 * which drops paths that are not rooted and may copy AppData paths once per user. The list is
 * built once, when JunkDefinitions is first touched, and JunkScanner uses it by default. So
 * "Low\Sun" after "...\AppData\Local" gives "...\AppData\LocalLow\Sun", and "\..\AMD" after
 * "C:\Windows" resolves to "C:\AMD".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Analyzer
{
    /// <summary>
    /// Provides functions for getting the special windows folders.
    /// Provides <see cref="SpecialFolders"/> enumeration that provides the possible
    /// as given by Windows.
    /// </summary>
    static class SHGetFolder
    {
        /// <summary>
        /// Gets a given special folder.
        /// </summary>
        /// <param name="hwndOwner">Window handle</param>
        /// <param name="nFolder">Special folder identifier</param>
        /// <param name="hToken">Impersonation token for the current user - default value: 0</param>
        /// <param name="dwFlags">Special folder retrieval options - default value: 0</param>
        /// <param name="pszPath">Resulting path of the special folder - by reference</param>
        /// <returns>Returns "0" if the special path could be retrieved - or -1 otherwise</returns>
        [DllImport("shell32.dll")]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] StringBuilder pszPath);
		
		/// <summary>
        /// Gets a given special folder.
        /// </summary>
        /// <param name="value">Identifier of the requested special folder.</param>
        /// <returns>Returns the path of the requested special folder - or an empty string if
        /// the special folder could not be found.</returns>
        public static string GetFolderPath(SpecialFolders value)
        {
            // 260 is the Windows MAX_PATH length; the call writes its path straight into this
            // builder, so the capacity must be at least that size before the call is made.
            var buf = new StringBuilder(260);
            // The return code is ignored, so on failure the buffer stays empty and an empty string
            // is returned. Rules built from it then start at a relative path such as "\Temp", which
            // JunkSearchRule drops.
            SHGetFolderPath(IntPtr.Zero, (int)value, IntPtr.Zero, 0, buf);
            // The marshaller copies the native text up to its terminating null back into the
            // builder, so the result holds only the path, with no padding out to the capacity.
            return buf.ToString();
        }

        /// <summary>
        /// This enumeration provides all possible special folders as given by Windows.
        /// </summary>
        public enum SpecialFolders
        {
            /// <summary>
            /// Desktop, \Windows\Desktop
            /// </summary>
            Desktop = 0,

            /// <summary>
            /// Each value is cast to int and passed unchanged as nFolder, so the values must stay
            /// equal to the shell's own identifiers; the gaps in the numbering are not to be closed
            /// or renumbered.
            /// </summary>
            Programs = 2,

            /// <summary>
            /// Personal and MyDocuments share the value 5, so both names request the same folder;
            /// converting 5 back to this enum, as ToString does, yields only one of the two names.
            /// </summary>
            Personal = 5,

            MyDocuments = 5,

            Favorites = 6,

            Startup = 7,

            Recent = 8,

            SendTo = 9,

            StartMenu = 11,

            MyMusic = 13,

            DesktopDirectory = 16,

            /// <summary>
            /// My Computer (usually empty)
            /// </summary>
            MyComputer = 17,

            Templates = 21,

            /// <summary>
            /// Rules built on ApplicationData become per-user when their path starts with the
            /// appdata environment variable, JunkSearchRule.UsersDirs is filled and the profile
            /// path is known; the profile part is then replaced by each user folder.
            /// </summary>
            ApplicationData = 26,

            /// <summary>
            /// Rules built on LocalApplicationData are compared in JunkSearchRule against
            /// Environment's local AppData folder; that prefix test is plain text, so the
            /// "Low\Sun\Java" rule, which lands in LocalLow, also matches and is copied per user.
            /// </summary>
            LocalApplicationData = 28,

            InternetCache = 32,

            Cookies = 33,

            History = 34,

            /// <summary>
            /// Rules built on CommonApplicationData fall outside both per-user AppData roots, so
            /// JunkSearchRule gives each of them a single path, even where the appended part itself
            /// contains "AppData".
            /// </summary>
            CommonApplicationData = 35,

            System = 37,

            /// <summary>
            /// This member is a separate lookup from GetProgramFilesFolder below; the NVIDIA
            /// installer rule takes its folder from that method, not from this identifier.
            /// </summary>
            ProgramFiles = 38,

            MyPictures = 39,

            CommonProgramFiles = 43,

            /// <summary>
            /// \Windows
            /// </summary>
            Windows = 36,

            /// <summary>
            /// On a 32-bit system this identifier may return an empty path, in which case the rules
            /// built on it are left without a folder.
            /// </summary>
            ProgramFilesX86 = 42
        }
    }

    /// <summary>
    /// Class that holds all junk definitions
    /// </summary>
    public class JunkDefinitions
    {
        /// <summary>
        /// The list of <see cref="JunkSearchRule"/> (all definitions) 
        /// </summary>
        public static List<JunkSearchRule> Rules = new List<JunkSearchRule>
        {
            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.CommonApplicationData) +
                    @"\AppData\Local\Microsoft\Windows\Explorer", "*.*", true),
			
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Temp", "*", true, 0, true),
			
            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.CommonApplicationData) +
                    @"\AppData\Local\Temp", "*", true, 0, true),
			
            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\temp", "*", true, 0, true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.CommonApplicationData) +
                    @"VMMLogs", "*.log", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\Microsoft.NET\Framework64\v4.0.30319\SetupCache", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Diagnostics", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\Logs\CBS", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\SysWOW64\config\systemprofile\AppData\Local\CrashDumps", "*.dmp", true),

            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows\WebCache.old", "*", true),
					
            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\microsoft\media player\art cache\localmls", "*", true),

            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\microsoft\media player\transcoded files cache", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\microsoft\windows\explorer", "*.db", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\system32\logfiles", "*", true),
					
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\syswow64\logfiles", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\modemlogs", "*.txt", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ProgramFilesX86) +
                    @"\Google\Update\Offline", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ProgramFilesX86) +
                    @"\Common Files\Windows Live\.cache", "*", true),

			// Previous Windows fault reports
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows\WER", "*", true),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.CommonApplicationData) +
                    @"\Microsoft\Windows\WER", "*", true),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.CommonApplicationData) +
                    @"\Dumps", "*", true),

			// Second Life user logs
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.CommonApplicationData) +
                    @"\AppData\SecondLife\logs", "*", true),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.CommonApplicationData) +
                    @"\AppData\SecondLife\cache", "*", true),

			// Office 2010 error reports
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Office\OffDiag", "*", true),

			//LibreOffice 3.6.2 temp
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\.libreoffice\3\user\uno_packages\cache", "thm*.tmp", true),		
			
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows\Explorer\ThumbCacheToDelete", "thm*.tmp", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows\Explorer", "thumbcache_*.db", false),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData), "IconCache.db", false),
			
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows\Explorer", "thumbcache_*.db", false),

			// Windows Mail Patterns
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows Mail", "*.jrs", false),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows Mail", "*.log", false),
					
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Microsoft\Windows Mail\Backup\old", "*", true),	
					
			// Google Crash Reports
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Google\CrashReports", "*", true),

			// Application Crash Dumps
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\CrashDumps", "*-dmp", true),

            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"Low\Sun\Java\Deployment\cache", "*", true), 

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\Downloaded Installations", "*", true),

			// Dropbox Logs
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\Dropbox\logs", "*.txt", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\Notepad++\backup", "*", true), 

			// PGP Cache
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\PGP Corporation\PGP\Cache", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\Skype\My Skype Received Files", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\Dalrotia\AntiVir Desktop\LOGFILES", "*.log", true),


			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\TeamViewer", "*.log", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.ApplicationData) +
                    @"\SkypePM", "*.ezlog", true),

			// Adobe updater logs
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.LocalApplicationData) +
                    @"\Adobe\Updater6", "*.log", true),

			// Windows
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\SoftwareDistribution\Download", "*", true),

			// Internet Explorer Update Backup 
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\ie7Updates","*",true),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\ie8Updates","*",true),
					
			// Windows Prefetch
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\Prefetch", "*.pf", true),
					
			// Error Reports
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\Minidump", "*.*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows), "Memory*.DMP", false),

            new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\SoftwareDistribution\DataStore\Logs", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows), "*.log", false),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows), "*.bak", false),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows), "log.txt", false),
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows), "scanndisk*.log", false),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                @"\System32\LogFiles", "*.*", true),
			
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\Debug","*.log",true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\Debug","*.lo_",true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\system32\WEBM\Logs","*.log",true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\system32\WEBM\Logs","*.lo_",true),
			
			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\..\AMD","*",true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\..\AMD", "*", true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\..\NVIDIA","*",true),

			new JunkSearchRule(SHGetFolder.GetFolderPath(SHGetFolder.SpecialFolders.Windows) +
                    @"\..\ATI", "*", true),

			new JunkSearchRule(GetProgramFilesFolder() + @"\NVIDIA Corporation\Installer2", "*", true),

			new JunkSearchRule(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\NVIDIA Corporation\Netservice\", "*.exe", true)

        };
	

    	/// <summary>
    	/// Gives the Program Files folder without the 32-bit suffix, for the NVIDIA installer rule.
    	/// Example: "C:\Program Files (x86)" ends with "(x86)", so " (x86)" is removed and
    	/// "C:\Program Files" is returned; a path that already lacks the suffix comes back as is.
    	/// </summary>
    	private static string GetProgramFilesFolder()
    	{
    		// Environment.GetFolderPath returns an empty string when the folder is unknown; that
    		// passes through unchanged, and the rule built on it is left with just "\NVIDIA
    		// Corporation\Installer2", which JunkSearchRule turns into an empty path.
    		var folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
    		// The test looks for "(x86)" without the space, but the replacement removes " (x86)"
    		// with it. So a folder ending in "(x86)" with no space before it is returned
    		// unchanged. Replace also strips the text wherever else it occurs in the path.
    		if (folder.EndsWith("(x86)"))
    			folder = folder.Replace(" (x86)", "");
    		return folder;
    	}
    }
}
