/*
 * Supplies two filesystem paths for the quarantine migration tool: a quarantine directory under
 * the common application data folder and a license file under the program files path. Both are
 * rebuilt from the environment on every read, and nothing is cached.
 */
using System;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IEndpointProtectionConfiguration))]
    public class EndpointProtectionConfiguration : IEndpointProtectionConfiguration
    {
        private readonly IEnvironment _environment;

        public EndpointProtectionConfiguration(IEnvironment environment)
        {
            _environment = environment;
        }

        public string QuarantineDirectory => Path.Combine(_environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                          "Dalrotia\\Endpoint Protection SDK\\quarantine");

        public string EppLicenseFilePath => Path.Combine(_environment.ProgramFilesPath,
                                                         "Dalrotia\\Security\\EndpointProtectionSdk\\EndpointProtectionSDK.lic");
    }
}
