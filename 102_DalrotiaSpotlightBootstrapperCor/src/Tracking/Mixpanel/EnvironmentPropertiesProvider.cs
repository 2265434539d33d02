/*
 * Supplies machine and process properties for the common tracking set: OS name and version,
 * installed UI language, architecture, SHA-2 and Azure code signing support, .NET Framework
 * version, process id and compatibility mode. Every value is read again on each GetProperties
 * call. An exception from any dependency escapes this method, so the collecting factory records
 * this provider as failed instead of receiving a partial set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    [ExportEx(typeof(IPropertiesProvider))]
    public class EnvironmentPropertiesProvider : IPropertiesProvider
    {
        private readonly IVersionHelper _versionHelper;
        private readonly IEnvironment _environment;
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;
        private readonly IFrameworkVersionProvider _frameworkVersionProvider;
        private readonly IProcessFactory _processFactory;
        private readonly ICompatibilityModeProvider _compatibilityModeProvider;
        private readonly IAzureCodeSigning _azureCodeSigning;

        public EnvironmentPropertiesProvider(
            IVersionHelper versionHelper,
            IEnvironment environment,
            ISha2AvailabilityProvider sha2AvailabilityProvider,
            IFrameworkVersionProvider frameworkVersionProvider,
            IProcessFactory processFactory,
            ICompatibilityModeProvider compatibilityModeProvider,
            IAzureCodeSigning azureCodeSigning)
        {
            _versionHelper = versionHelper;
            _environment = environment;
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
            _frameworkVersionProvider = frameworkVersionProvider;
            _processFactory = processFactory;
            _compatibilityModeProvider = compatibilityModeProvider;
            _azureCodeSigning = azureCodeSigning;
        }

        public IDictionary<string, object> GetProperties()
        {
            // ToString(3) keeps three version parts, so 10.0.19045.0 becomes 10.0.19045. The
            // version is null if the helper returns none, and ToString(3) throws ArgumentException
            // if the version has no build part. Os Platform tests arm64 before the 64-bit flag, so
            // an ARM64 system reports arm64 rather than x64; any other non-64-bit system reports
            // x86. InstalledUICulture is the language the OS was installed with, not the current
            // user's.
            return new Dictionary<string, object>
            {
                { "$os", "Windows" },
                { "$os_version", _versionHelper.GetOsVersion()?.ToString(3) },
                { "Os Language", CultureInfo.InstalledUICulture.Name },
                { "Os Platform", _environment.IsArm64OperatingSystem ? "arm64" : _environment.Is64BitOperatingSystem ? "x64" : "x86" },
                { "sha2_support", _sha2AvailabilityProvider.IsAvailable() },
                { ".NET Framework Version", _frameworkVersionProvider.GetInstalledVersion() },
                { "Process ID", _processFactory.GetCurrent().Id },
                { "Compatibility Mode", _compatibilityModeProvider.GetCurrentProcessCompatibilityMode() },
                { "acs_support", _azureCodeSigning.IsSupported() }
            };
        }
    }
}
