/*
 * Describes the optional Optimizer Host package so the engine can detect and remove it; it carries
 * no download or install info. Detection looks for its uninstaller executable under Program Files.
 * Uninstall runs with silent switches, a timestamped log file and a retry policy, and a
 * post-uninstall callback reports any outcome as Success so this package cannot fail the wider
 * uninstall.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class OptimizerHostPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Used both by the retry policy and for the log file timestamp.
        /// </summary>
        private readonly IClock _clock;
        private readonly IEnvironment _environment;
        private readonly ILogger _logger = LoggerFactory.GetLogger<OptimizerHostPackageInfoCreator>();

        public OptimizerHostPackageInfoCreator(IClock clock, IEnvironment environment)
        {
            _clock = clock;
            _environment = environment;
        }

        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // The uninstall arguments, including the log path and its timestamp, are generated
            // once when Create runs, not per uninstall attempt.
            return new ApplicationPackageInfo
            {
                PackageId = "optimizer-host",
                DetectionInfo = new UninstallerFileDetectionInfo($@"{_environment.ProgramFilesPath}\Dalrotia\Optimizer Host\unins000.exe"),
                Optional = true,
                WhenInstalled = DeployAction.Skip,
                UninstallInfo = new UninstallInfo
                {
                    RetryPolicy = new AwaitRetryPolicy(_clock, 1, TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(1)),
                    AverageDuration = TimeSpan.FromMinutes(1),
                    Arguments = GenerateUninstallArguments(),
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Prepend,
                    PostUninstallAction = result =>
                    {
                        if (result.Outcome == OperationOutcome.Success)
                        {
                            return result;
                        }
                        
                        // A Fail, Meh or Ok outcome is rewritten to Success, keeping the restart
                        // flag, exit code and errors so they stay visible to callers.
                        _logger.Warn($"Uninstallation was not successful. Overwriting result to avoid influencing the uninstallation flow.");
                        
                        return new OperationResult(OperationOutcome.Success, result.IsRestartRequired, result.ExitCode, result.Errors);
                    }
                }
            };
        }

        private string GenerateUninstallArguments()
        {
            string logFile = GenerateLogFilePath("dalrotia_optimizer_host_uninstall");
            // Example output: /LOG="<temp>\dalrotia_optimizer_host_uninstall_<timestamp>.log"
            // /VERYSILENT /SUPPRESSMSGBOXES /NORESTART, with the log path quoted so spaces in the
            // temp folder stay inside one argument.
            string[] parameters = {
                $"/LOG=\"{logFile}\"",
                "/VERYSILENT",
                "/SUPPRESSMSGBOXES",
                "/NORESTART"
            };
            return string.Join(" ", parameters);
        }
        private string GenerateLogFilePath(string logFilePrefix)
        {
            // A millisecond timestamp keeps the log names unique, for example
            // dalrotia_optimizer_host_uninstall_20240101120000123.log.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                $"{logFilePrefix}_{_clock.Now:yyyyMMddHHmmssfff}.log");
        }
    }
}
