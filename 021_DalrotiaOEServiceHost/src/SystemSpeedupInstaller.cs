/*
 * Installer steps for the SystemSpeedup package. It skips installing when no package item is
 * given, or when the product is already installed and no license key comes with the item. It
 * builds the installer command line either by filling placeholders in a preset template or from
 * fixed switches, and it maps the deployment result to a service status. PrepareInstallation and
 * AfterInstall do nothing. PrepareCommandLineParameters stores a command line it builds back into
 * the package item, so a later call for the same item takes the template path.
 */
namespace Dalrotia.OE.ServiceHost
{
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.ServiceModel;

    /// <summary>
    /// The SystemSpeedup installer.
    /// </summary>
    public class SystemSpeedupInstaller : ICustomInstaller
    {
        /// <summary>
        /// The service status provider.
        /// </summary>
        private readonly IServiceStatusProvider serviceStatusProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemSpeedupInstaller"/> class. 
        /// </summary>
        /// <param name="serviceStatusProvider">
        /// The service status provider.
        /// </param>
        public SystemSpeedupInstaller(IServiceStatusProvider serviceStatusProvider)
        {
            this.serviceStatusProvider = serviceStatusProvider;
        }

        /// <summary>The should installation be skipped.</summary>
        /// <param name="packageItem">The package item.</param>
        /// <returns>True if the installtion should be skipped.</returns>
        public bool ShouldInstallationBeSkipped(IPackageItem packageItem)
        {
            // A null item is always skipped. Installed with key "K1" gives false; installed with
            // an empty key gives true; not installed gives false whatever the key.
            if (packageItem == null || (this.serviceStatusProvider.IsInstalled() && string.IsNullOrEmpty(packageItem.LicenseKey)))
            {
                return true;
            }

            return false;
        }

        /// <summary>The prepare installation.</summary>
        /// <param name="packageItem">The package item.</param>
        /// <returns>The preparation was successful.</returns>
        public bool PrepareInstallation(IPackageItem packageItem)
        {
            return true;
        }

        /// <summary>The prepare command line parameters.</summary>
        /// <param name="packageItem">The package item.</param>
        /// <returns>The command line parameters.</returns>
        public string PrepareCommandLineParameters(IPackageItem packageItem)
        {
            if (packageItem == null)
            {
                return string.Empty;
            }

            // A non-empty preset command line wins: the fixed switches below are not added, and
            // only its placeholders are filled in.
            if (!string.IsNullOrEmpty(packageItem.CommandLineParameters))
            {
                return this.ReplacePlaceholders(packageItem.CommandLineParameters, packageItem.LicenseKey, packageItem.Email);
            }

            // For example, key K1, email a@b and a short language string s give "/install /OTC=K1
            // /EMAIL=a@b /VERYSILENT /LANGUAGE=s". An empty key or email just drops its switch.
            var commandLineParameters = "/install";

            if (!string.IsNullOrEmpty(packageItem.LicenseKey))
            {
                commandLineParameters += " /OTC=" + packageItem.LicenseKey;
            }

            if (!string.IsNullOrEmpty(packageItem.Email))
            {
                commandLineParameters += " /EMAIL=" + packageItem.Email;
            }

            commandLineParameters += " /VERYSILENT";

            commandLineParameters += " /LANGUAGE=" + OeProductInfo.Instance.Culture.GetShortLanguage();

            // After this write-back, a second call on the same item goes through
            // ReplacePlaceholders. The stored string has no placeholders, so it comes back
            // unchanged, even if LicenseKey or Email changed in the meantime.
            packageItem.CommandLineParameters = commandLineParameters;

            return commandLineParameters;
        }

        /// <summary>The after install.</summary>
        /// <param name="installSucceeded">The install succeeded.</param>
        public void AfterInstall(bool installSucceeded)
        {
        }

        /// <summary>
        /// Gets the after install service status.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="exitCode">The exit code.</param>
        /// <returns>The service state.</returns>
        public Status GetAfterInstallServiceStatus(DeploymentResult result, int exitCode)
        {
            // Both restart results are checked first, so they report NotInstalledNeedsRestart
            // instead of falling into the general failure branch. exitCode is never consulted.
            if (result == DeploymentResult.NeedsRestart || result == DeploymentResult.RestartAndRetry)
            {
                return Status.NotInstalledNeedsRestart;
            }

            if (result != DeploymentResult.Success)
            {
                return Status.NotInstalled;
            }

            return Status.Installed;
        }

        /// <summary>
        ///  Replaces the placeholders "$(EMAIL)", "$(LICENSE_KEY)" and "$(TWO_LETTER_LANGUAGE)"
        /// </summary>
        /// <param name="commandLine">Command Line Argument</param>
        /// <param name="licenseKey">License Key</param>
        /// <param name="email">Email Address</param>
        /// <returns>Replaced Command Line Argument</returns>
        private string ReplacePlaceholders(string commandLine, string licenseKey, string email)
        {
            // The email and key placeholders expand to the whole switch, not the bare value, and
            // to nothing when the value is empty. For example, "/install $(LICENSE_KEY) $(EMAIL)"
            // with key K1 and no email becomes "/install /OTC=K1 ", trailing space included.
            var replacedCommandLine = commandLine.Replace("$(EMAIL)", string.IsNullOrEmpty(email) ? string.Empty :  "/EMAIL=" + email);           
            replacedCommandLine = replacedCommandLine.Replace("$(LICENSE_KEY)", string.IsNullOrEmpty(licenseKey) ? string.Empty : "/OTC=" + licenseKey);
            // Unlike the other two, the language placeholder becomes the bare value with no switch
            // name.
            replacedCommandLine = replacedCommandLine.Replace("$(TWO_LETTER_LANGUAGE)", OeProductInfo.Instance.Culture.GetShortLanguage());
            return replacedCommandLine;
        }
    }
}
