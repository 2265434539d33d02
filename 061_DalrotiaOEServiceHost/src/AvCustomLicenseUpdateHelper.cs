/*
 * Prepares an antivirus license update in two steps. Prepare writes the license to a key file in
 * the application data directory, and CreateCommandLine builds a command line from that file's
 * path followed by any extra parameters.
 */
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AvCustomLicenseUpdateHelper : BaseCustomLicenseUpdateHelper
    {
        /// <summary>
        /// The same path is used both for writing the key file and for the command line, so the two
        /// stay in step.
        /// </summary>
        private readonly string licenseKeyPath = OeProductInfo.Instance.MakeFullPathInAppDataDirectory("hbedv.key");

        public AvCustomLicenseUpdateHelper(LicenseUpdateMessage licenseUpdateMessage)
            : base(licenseUpdateMessage)
        {
        }

        public override DeploymentResult Prepare()
        {
            return CreateKeyFile(LicenseUpdateMessage.License);
        }

        public override string CreateCommandLine()
        {
            // When Parameters is null or empty the command line is the path alone. For example,
            // "/x" produces the path, a space and "/x".
            return string.IsNullOrEmpty(LicenseUpdateMessage.Parameters)
                ? licenseKeyPath
                : licenseKeyPath + " " + LicenseUpdateMessage.Parameters;
        }

        private DeploymentResult CreateKeyFile(string license)
        {
            try
            {
                var avSetupLicenseKeyWriter = new AvSetupLicenseKeyWriter(licenseKeyPath);
                avSetupLicenseKeyWriter.CreateLicenseKeyFile(license);
                return DeploymentResult.Success;
            }
            catch
            {
                return DeploymentResult.CantCreateLicenseFile;
            }
        }
    }
}
