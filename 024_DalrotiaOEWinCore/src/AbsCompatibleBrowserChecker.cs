/*
 * Picks a browser for opening links and launches it as the logged-on user. GetCompatibleBrowser
 * tries these in order: a running Chrome process, a running Firefox at major version 26 or later,
 * the user's default browser, an installed Chrome, then an installed compatible Firefox. It
 * returns NONE when none of them match. The process watcher and the default-browser lookup are
 * created lazily on first use, and their internal setters can replace them before that.
 * RunBrowserWithSymlink then starts the chosen browser's installed executable with the link as its
 * argument.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System;

namespace Dalrotia.OE.WinCore
{
    public sealed class AbsCompatibleBrowserChecker : IAbsCompatibleBrowserChecker, IDisposable
    {
        private IProcessWatcher processWatcher;
        internal IProcessWatcher ProcessWatcher
        {
            // The watcher is created on first access, so a value assigned through the setter
            // before then replaces the default.
            get { return processWatcher ?? (processWatcher = new ProcessWatcher()); }
            set { processWatcher = value; }
        }

        private IDefaultBrowser defaultBrowser;
        internal IDefaultBrowser DefaultBrowser
        {
            get { return defaultBrowser ?? (defaultBrowser = new DefaultBrowser()); }
            set { defaultBrowser = value; }
        }

        /// <summary>
        /// return the browser name for the current os
        /// </summary>
        /// <param name="browser">browser type</param>
        public string GetBrowserName(Browser browser)
        {
            switch (browser)
            {
                case Browser.CHROME:
                    return "chrome";
                case Browser.FIREFOX:
                    return "firefox";
            }
            // Any other value, including NONE, maps to an empty name.
            return string.Empty;
        }

        public Browser GetCompatibleBrowser()
        {
            if (ProcessWatcher.ProcessExists("chrome"))
            {
                return Browser.CHROME;
            }

            if (ProcessWatcher.ProcessExists("firefox") && IsFirefoxVersionGreater21())
            {
                return Browser.FIREFOX;
            }

            Browser defaultBrowser = GetDefaultBrowser();
            // && binds tighter than ||, so a Chrome default qualifies without a version check,
            // while a Firefox default must also pass the version check.
            if (defaultBrowser == Browser.FIREFOX && IsFirefoxVersionGreater21() ||
                defaultBrowser == Browser.CHROME)
            {
                return defaultBrowser;
            }

            if (AbsProductInfo.IsGoogleChromeInstalled())
            {
                return Browser.CHROME;
            }

            if (AbsProductInfo.IsCompatibelFirefoxInstalled())
            {
                return Browser.FIREFOX;
            }

            return Browser.NONE;
        }

        private bool IsFirefoxVersionGreater21()
        {
            string firefoxVersion = AbsProductInfo.GetBrowserVersion("FIREFOX.EXE");
            return CheckFirefoxVersionCompatible(firefoxVersion);
        }

        public bool CheckFirefoxVersionCompatible(string firefoxVersion)
        {
            if (firefoxVersion == null || string.IsNullOrEmpty(firefoxVersion))
                return false;

            var splitString = firefoxVersion.Split(new[] {'.'});
            int version = 0;
            // Only the part before the first dot is parsed, and a non-numeric part leaves version
            // at 0 so the check fails. For "27.0.1" the split gives "27" and the result is true,
            // while "25.0" gives 25 and false.
            int.TryParse(splitString[0], out version);
            if (version < 26) // 26.0
                return false;

            return true;
        }

        /// <summary>
        /// Starts the browser process with symlink and returns the pid of the started process.
        /// </summary>
        /// <param name="browser">browser Type</param>
        /// <param name="symLink">symLink</param>
        public int RunBrowserWithSymlink(Browser browser, string symLink)
        {
            if (browser == Browser.CHROME)
            {
                ulong pid = ProcessUtils.RunProcessAsUserReturningPid(AbsProductInfo.GetGoogleChromeInstallationPath(), symLink);
                // The process id comes back as a ulong and is narrowed to int here.
                return (int)pid;
            }
            if (browser == Browser.FIREFOX)
            {
                ulong pid = ProcessUtils.RunProcessAsUserReturningPid(AbsProductInfo.GetFirefoxInstallationPath(), symLink);
                return (int)pid;
            }

            string msg = string.Format("Browser '{0}' can't be opend with link '{1}'", browser, symLink);
            // Only Chrome and Firefox can be launched, so any other value, including NONE, throws
            // instead of returning a pid.
            throw new Exception(msg);
        }

        private Browser GetDefaultBrowser()
        {
            string sid = SessionUtils.GetLoggedOnUserSid();
            string defaultBrowserProcess = DefaultBrowser.GetExecutablePath(sid);
			// Firefox is tested first, so a path containing both substrings is reported as
			// Firefox, and the match is case-sensitive.
			if (defaultBrowserProcess.Contains("firefox"))
			{
				return Browser.FIREFOX;
			} else if (defaultBrowserProcess.Contains("chrome"))
			{
				return Browser.CHROME;
			}

            return Browser.NONE;
        }

        public void Dispose()
        {
           
        }
    }
}
