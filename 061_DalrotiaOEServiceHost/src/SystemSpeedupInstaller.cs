/*
 * Exported through MEF as the "SystemSpeedup" custom installer, this class builds an installer
 * command line from a package item and maps deployment results to a service status. An explicit
 * command line on the package wins, with its placeholders filled in; otherwise one is assembled
 * from the license key, the email, a silent flag and the product culture's short language, and
 * stored back on the package. Preparation always reports success, and no progress events are ever
 * raised.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(ICustomInstaller))]
    [InstallerMetadata("SystemSpeedup")]
    public class SystemSpeedupInstaller : ICustomInstaller
    {
        public event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged
        {
            // Handlers are discarded, so subscribers never receive progress notifications.
            add {}
            remove {}
        }

        public bool PrepareInstallation(IPackageItem packageItem)
        {
            return true;
        }

        public string PrepareCommandLineParameters(IPackageItem packageItem)
        {
            if (packageItem == null)
            { 
                return string.Empty;
            }

            // use explicitely set commandline
            if (!string.IsNullOrEmpty(packageItem.CommandLineParameters))
            {
                // The explicit line is returned but not written back to the package, unlike the
                // generated one.
                return ReplacePlaceholders(packageItem.CommandLineParameters, packageItem.LicenseKey, packageItem.Email);
            }
            
            var cmd = "/install";

            if (!string.IsNullOrEmpty(packageItem.LicenseKey))
            {
                // For example, key "K1" and email "a@b" give "/install /OTC=K1 /EMAIL=a@b
                // /VERYSILENT /LANGUAGE=" followed by the short language.
                cmd += " /OTC=" + packageItem.LicenseKey; 
            }

            if (!string.IsNullOrEmpty(packageItem.Email))
            {
                cmd += " /EMAIL=" + packageItem.Email;
            }

            cmd += " /VERYSILENT";
            cmd +=  " /LANGUAGE=" + OeProductInfo.Instance.Culture.GetShortLanguage();
            // Storing the result means a later call on the same item takes the explicit branch
            // instead of rebuilding.
            return packageItem.CommandLineParameters = cmd;
        }

        public void AfterInstall(bool installSucceeded)
        {
        }

        public Status GetAfterInstallServiceStatus(DeploymentResult result, int exitCode)
        {
            // Both restart outcomes map to NeedsRestart, and every other non-success result maps
            // to Error.
            if (result == DeploymentResult.NeedsRestart || result == DeploymentResult.RestartAndRetry)
            {
                return Status.NeedsRestart;
            }
            else if (result != DeploymentResult.Succeeded)
            {
                return Status.Error;
            }
            return Status.Installed;
        }

        private string ReplacePlaceholders(string commandLine, string licenseKey, string email)
        {
            // Each token expands to its whole switch, or to nothing when the value is missing, so
            // templates write "$(EMAIL)" rather than "/EMAIL=$(EMAIL)".
            return commandLine.Replace("$(EMAIL)", string.IsNullOrEmpty(email) ? string.Empty : "/EMAIL=" + email)
                              .Replace("$(LICENSE_KEY)", string.IsNullOrEmpty(licenseKey) ? string.Empty : "/OTC=" + licenseKey)
                              .Replace("$(TWO_LETTER_LANGUAGE)", OeProductInfo.Instance.Culture.GetShortLanguage());

        }
    }
}
