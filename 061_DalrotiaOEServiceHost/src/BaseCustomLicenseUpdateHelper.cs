/*
 * Validates a license update message and checks the installed product version before a license
 * update runs. CheckMessagePayload checks three required fields and returns the result for the
 * first one that is empty. Verify passes the installed app info to the minimum-version check.
 * Prepare and CreateCommandLine are virtual hooks that subclasses may override; by default the
 * command line is the message's Parameters, unchanged. The message is stored once in the
 * constructor, and every member reads it from there.
 */
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public abstract class BaseCustomLicenseUpdateHelper : ICustomLicenseUpdateHelper
    {
        protected readonly LicenseUpdateMessage LicenseUpdateMessage;

        protected BaseCustomLicenseUpdateHelper(LicenseUpdateMessage licenseUpdateMessage)
        {
            LicenseUpdateMessage = licenseUpdateMessage;
        }

        public DeploymentResult CheckMessagePayload()
        {
            // Fields are checked in the order service id, license, executable, and the first empty
            // one decides the result. A message missing both license and executable therefore
            // reports LicenseNotProvided.
            if (string.IsNullOrEmpty(LicenseUpdateMessage.ServiceIdentifier))
            {
                return DeploymentResult.ServiceIdNotProvided;
            }
            if (string.IsNullOrEmpty(LicenseUpdateMessage.License))
            {
                return DeploymentResult.LicenseNotProvided;
            }
            if (string.IsNullOrEmpty(LicenseUpdateMessage.Executable))
            {
                return DeploymentResult.ExecutableNotProvided;
            }
            return DeploymentResult.Success;
        }

        public virtual DeploymentResult Verify(AppInfo appInfo)
        {
            var result = IsLicenseUpdateSupportedByInstalledProduct(appInfo);
            if (result != DeploymentResult.Success)
            {
                return result;
            }
            return DeploymentResult.Success;
        }

        public virtual DeploymentResult Prepare()
        {
            return DeploymentResult.Success;
        }

        public virtual string CreateCommandLine()
        {
            return LicenseUpdateMessage.Parameters;
        }

        protected DeploymentResult IsLicenseUpdateSupportedByInstalledProduct(AppInfo appInfo)
        {
            // With no minimum version set, any installed version passes, even a DisplayVersion
            // that would not parse.
            if (string.IsNullOrEmpty(LicenseUpdateMessage.MinimumVersion))
            {
                return DeploymentResult.Success;
            }
            try
            {
                // Example: an installed "12.3.1" against a minimum of "12.3" gives Success,
                // because Version treats the missing build part as lower than 1. A DisplayVersion
                // such as "12" or "12.1-beta" throws.
                var installedProductVersion = new System.Version(appInfo.DisplayVersion);
                var minimumProductVersionFromFlavor = new System.Version(LicenseUpdateMessage.MinimumVersion);

                if (installedProductVersion >= minimumProductVersionFromFlavor)
                {
                    return DeploymentResult.Success;
                }
            }
            catch
            {
                // A DisplayVersion that is null or cannot be parsed is reported the same way as an
                // installed version that is too old.
                return DeploymentResult.MinimumProductVersionNotInstalled;
            }
            return DeploymentResult.MinimumProductVersionNotInstalled;
        }
    }
}
