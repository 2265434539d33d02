/*
 * Immutable result of package detection: whether the package is installed and, optionally, the
 * string used to uninstall it. Instances come only from the two factory methods, since the
 * constructor is private.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    public class PackageState
    {
        /// <summary>
        /// One shared instance serves every NotInstalled call, so not-installed states are
        /// reference-equal and carry no uninstall string.
        /// </summary>
        private static readonly PackageState NotInstalledState = new PackageState(false);

        /// <summary>
        /// Unlike NotInstalled, this builds a new instance on each call, because each one may carry
        /// its own uninstall string.
        /// </summary>
        public static PackageState Installed(string uninstallString = null)
        {
            return new PackageState(true, uninstallString);
        }

        public static PackageState NotInstalled()
        {
            return NotInstalledState;
        }
 
        private PackageState(bool isInstalled, string uninstallString = null)
        {
            IsInstalled = isInstalled;
            UninstallString = uninstallString;
        }

        public bool IsInstalled { get; }
        public string UninstallString { get; }
    }
}
