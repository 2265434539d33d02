using Dalrotia.Acp.Resources.ConnectServices;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Dalrotia.OE.WinCore.Utility
{
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Encapsulates the logic regarding the default browser.
    /// This class uses the Singleton pattern
    /// </summary>
    public class DefaultBrowser : IDefaultBrowser, IDefaultBrowserInfo
    {
        private static DefaultBrowser instance;

        private readonly IUriLauncher uriLauncher;

        private IShellAssociationHandler shellAssociationHandler;

        private string currentBrowserPath = string.Empty;

        internal DefaultBrowser()
        {
            this.uriLauncher = new UriLauncher(new ProcessController());
        }

        /// <summary>
        /// Gets the instance of the class
        /// </summary>
        public static DefaultBrowser Instance
        {
            get
            {
                // Created on first access, and every later access returns that same object.
                return instance ?? (instance = new DefaultBrowser());
            }
        }

        internal IShellAssociationHandler ShellAssociationHandler
        {
            get
            {
                // Created on first use. The setter lets another handler be supplied, and assigning
                // null makes the next read create a new default handler.
                return this.shellAssociationHandler ?? (this.shellAssociationHandler = new ShellAssociationHandler(new RegistryAccess()));
            }

            set
            {
                this.shellAssociationHandler = value;
            }
        }

        public void OpenSecure(System.Uri uriToOpen)
        {
            // The path may be empty when no web-link association is found.
            this.uriLauncher.OpenSecure(this.GetExecutablePathForCurrentUser(), uriToOpen);
        }

        /// <summary>
        /// Sets the path to the browser executable.
        /// </summary>
        /// <param name="browser">Path to the browser executable.</param>
        /// <remarks>Necessary for Unit Tests, where System.Diagnostics.Process.Start gets mocked but
        ///          System.Diagnostcis.Process.Start.FileName is null</remarks>
        public void SetCurrentBrowserPath(string browser)
        {
            currentBrowserPath = browser;
        }

        /// <summary>
        /// Gets the path to the default browser executable.
        /// </summary>
        /// <returns>The full path to the executable</returns>
        public string GetExecutablePathForCurrentUser()
        {
            // A path set through SetCurrentBrowserPath overrides the association lookup. Setting
            // null or empty restores the lookup.
            if (!string.IsNullOrEmpty(currentBrowserPath))
                return currentBrowserPath;

            var commandline = this.ShellAssociationHandler.GetShellHttpOpenCommandForCurrentUser();
            return this.ExtractExecutablePathFromCommandline(commandline);
        }

        // The default browser of the given Windows user (joined for IDefaultBrowserInfo's callers).
        public string GetExecutablePath(System.Security.Principal.WindowsIdentity identity)
        {
            return GetExecutablePath(identity.User?.Value);
        }

        public string GetExecutablePath(string userSid)
        {
            // An empty SID yields an empty path before the fixed path is checked, so
            // GetBrowserData then returns null.
            if (string.IsNullOrEmpty(userSid))
            {
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(currentBrowserPath))
                return currentBrowserPath;

            string commandline = this.ShellAssociationHandler.GetShellHttpOpenCommand(userSid);
            return this.ExtractExecutablePathFromCommandline(commandline);
        }

        /// <summary>
        /// Gets the browser data for current default browser.
        /// </summary>
        /// <returns>The browser name and version, or null if the executable does not exist.</returns>
        public BrowserData GetBrowserData(string userSid)
        {
            var executablePath = this.GetExecutablePath(userSid);
            return this.GetBrowserDataFromPath(executablePath);
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        private BrowserData GetBrowserDataFromPath(string executablePath)
        {
            // An empty or missing path gives null instead of reading version data from a file that
            // is not there.
            if (File.Exists(executablePath))
            {
                var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(executablePath);
                return new BrowserData
                {
                    Browser = BrowserInfo.BrowserOf(executablePath),
                    Name = fileVersionInfo.ProductName,
                    Version = fileVersionInfo.ProductVersion,
                    Default = "1"
                };
            }
            return null;
        }

        private string ExtractExecutablePathFromCommandline(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
                return string.Empty;

            //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724265(v=vs.85).aspx
            //There are multiple ways how Windows deals with full paths, paths with environment variables etc.,
            //but we don't take this into account: a quoted path is extracted, anything else is returned as is.
            //Example: "C:\Program Files (x86)\Google\Chrome\Application\chrome.exe" -- "%1"
            if (commandLine.StartsWith("\"") && commandLine.IndexOf("\"", 1, System.StringComparison.Ordinal) > 1)
                return commandLine.Split('\"')[1];

            return commandLine;
        }
    }
}
