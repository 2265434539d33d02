/*
 * Builds the command line for the endpoint protection SDK installer as one string of /Name or
 * /Name="value" switches. For() chains fixed silent-install flags with several kinds of values:
 * paths from IEnvironment, a clock-stamped log file, the update server URL from
 * DalrotiaHostedPackageSettings and the config file path. It then adds test-only switches when
 * tracking targets the Test project. The nested builder appends everything into one StringBuilder,
 * and its implicit string conversion turns it into the result.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IEndpointProtectionInstallArguments))]
    internal class EndpointProtectionInstallArguments : IEndpointProtectionInstallArguments
    {
        private readonly IEnvironment _environment;
        private readonly IClock _clock;
        private readonly ITrackingOptions _trackingOptions;
        private readonly IEndpointProtectionSdkConfigFile _configFile;
        private readonly IDownloadSourceProvider _downloadSourceProvider;

        public EndpointProtectionInstallArguments(IEnvironment environment, IClock clock, ITrackingOptions trackingOptions,
            IEndpointProtectionSdkConfigFile configFile, IDownloadSourceProvider downloadSourceProvider)
        {
            _environment = environment;
            _clock = clock;
            _trackingOptions = trackingOptions;
            _configFile = configFile;
            _downloadSourceProvider = downloadSourceProvider;
        }

        public string For(BackendEnvironment environment)
        {
            // LogMaxFileSize is 10485760 bytes, which is 10 × 1024 × 1024 (10 MiB). The log name
            // stamps the clock's time as 14 digits (yyyyMMddHHmmss), so each run gets its own file
            // in the temp folder.
            var arguments = new CommandLineArgumentsBuilder()
                .AddMany("SP", "VERYSILENT", "SUPPRESSMSGBOXES", "NORESTART")
                .Add("DIR", Path.Combine(_environment.OsArchitectureDependentProgramFilesPath, "Dalrotia"))
                .Add("AppData", Path.Combine(_environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia"))
                .Add("License", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EndpointProtectionSDK.lic"))
                .Add("Log", Path.Combine(Path.GetTempPath(), $"dalrotia_endpoint_protection_sdk_setup_{_clock.Now:yyyyMMddHHmmss}.log"))
                .Add("CACApplication", Path.Combine(_environment.ProgramFilesPath, "Dalrotia\\Security\\Dalrotia.Spotlight.UI.AdministrativeRightsProvider.exe"))
                .Add("WscAppName", "Dalrotia Security")
                .Add("UpdateServer", GetUpdateServerUrl(environment).ToString())
                .Add("UiPath", Path.Combine(_environment.ProgramFilesPath, "Dalrotia\\Security\\Dalrotia.Spotlight.UI.Application.exe"))
                .Add("Config", _configFile.GetPath())
                .Add("UpdateAfterInstall", "off")
                .Add("LogMaxFileSize", "10485760");
            // Only the Test tracking project gets a fixed UniqueId, telemetry off and Debug
            // logging, appended after the common switches.
            if (_trackingOptions.TrackingProject == TrackingProject.Test)
            {
                arguments.Add("UniqueId", "r@Nd0m73$71D~CI_AUTOMATION_TESTS_")
                         .Add("InfoTelemetry", "off")
                         .Add("LogLevel", "Debug");
            }

            // The implicit conversion returns the finished string, e.g. /SP /VERYSILENT
            // /SUPPRESSMSGBOXES /NORESTART /DIR="..." and so on.
            return arguments;
        }

        private Uri GetUpdateServerUrl(BackendEnvironment environment)
        {
            return new Uri($"https://{DalrotiaHostedPackageSettings.GetUpdateDomain(environment, _downloadSourceProvider.GetDownloadSource())}/download/");
        }

        private class CommandLineArgumentsBuilder
        {
            private readonly StringBuilder _builder = new StringBuilder();

            public CommandLineArgumentsBuilder AddMany(params string[] arguments)
            {
                // Each name is added without a value, so it becomes a bare switch such as
                // /VERYSILENT.
                arguments.ForEach(arg => Add(arg));
                return this;
            }

            public CommandLineArgumentsBuilder Add(string argumentName, string argumentValue = null)
            {
                // One space separates switches; the first switch gets no leading space.
                if (_builder.Length > 0)
                {
                    _builder.Append(' ');
                }

                _builder.Append('/');
                _builder.Append(argumentName);

                // A null value leaves a bare switch, while an empty string still writes /Name="".
                if (argumentValue == null)
                {
                    return this;
                }

                // The value is wrapped in double quotes as is, so a path with spaces stays one
                // argument: Add("DIR", @"C:\P F\Dalrotia") writes /DIR="C:\P F\Dalrotia".
                _builder.Append("=\"");
                _builder.Append(argumentValue);
                _builder.Append('"');

                return this;
            }

            public static implicit operator string(CommandLineArgumentsBuilder builder)
            {
                return builder._builder.ToString();
            }
        }
    }
}
