/*
 * Starts a new copy of the bootstrapper from a downloaded file, passing on this process's command
 * line, and then closes the current instance. Restart builds the argument list, launches the file
 * through a runner from the secure runner factory, and waits for the ready indicator. Only after
 * the launch reports success does it close the main window with the self-update exit code. Every
 * failure is logged and reported as false, so a caller can keep the current instance running.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    [ExportEx(typeof(IApplicationStarter))]
    public class ApplicationStarter : IApplicationStarter
    {
        /// <summary>
        /// Upper bound in minutes handed to the ready indicator, so a new instance that never shows
        /// a window cannot hold this one open indefinitely.
        /// </summary>
        private const int ApplicationReadyWaitTimeoutMinutes = 5;
        /// <summary>
        /// Arguments with this prefix, compared case-insensitively, are dropped before the restart
        /// so the new instance does not receive them again.
        /// </summary>
        private const string OriginalFileNamePrefix = "OriginalFileName=";
        private readonly IEnvironment _environment;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ISecureRunnerFactory _secureRunnerFactory;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IBootstrapperReadyIndicator _bootstrapperReadyIndicator;
        private readonly ILogger _logger = LoggerFactory.GetLogger<ApplicationStarter>();

        public ApplicationStarter(IEnvironment environment, IFileSystemUtils fileSystemUtils, ISecureRunnerFactory secureRunnerFactory,
            IMainWindowHelper mainWindowHelper, IBootstrapperReadyIndicator bootstrapperReadyIndicator)
        {
            _environment = environment;
            _fileSystemUtils = fileSystemUtils;
            _secureRunnerFactory = secureRunnerFactory;
            _mainWindowHelper = mainWindowHelper;
            _bootstrapperReadyIndicator = bootstrapperReadyIndicator;
        }

        /// <summary>
        /// Returns true only after the new process was launched and this window was asked to close;
        /// a null or missing file, a failed launch or any exception gives false.
        /// </summary>
        public bool Restart(FileInfo newApplication)
        {
            try
            {
                if (newApplication == null || !_fileSystemUtils.FileExists(newApplication.FullName))
                {
                    _logger.Error("Cannot create new instance, file does not exist");
                    return false;
                }

                _logger.Info("Creating a new instance");

                // The forwarded arguments come first and the two fixed settings are appended at
                // the end.
                var newAppArgs = FilterArgumentsForRestart().Concat(AdditionalArguments);
                var newAppStarted = StartApplication(newApplication.FullName, newAppArgs);

                if (newAppStarted)
                {
                    _logger.Info("New instance created, waiting for it ready");

                    // The outcome of the wait is not checked, so after readiness or after the
                    // five-minute limit the code below closes this instance either way.
                    WaitApplicationReady(); // wait for process and main window to be created

                    _logger.Info("All ready, closing this instance");

                    _mainWindowHelper.Close(ExitCode.SelfUpdateInitiated);
                    return true;
                }

                _logger.Error("Failed to create a new instance");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Application restart failed");
            }
            return false;
        }

        private bool StartApplication(string appName, IEnumerable<string> args)
        {
            // Arguments are joined with single spaces; an argument containing spaces or quotes is
            // quoted.
            return _secureRunnerFactory.Create().Run(new ApplicationContext(appName, string.Join(" ", args.Select(QuoteArgument).ToArray()).Trim()), null);
        }

        /// <summary>
        /// Leaves an argument untouched when it is empty or has no space, tab or quote. For
        /// example, a "b" becomes "a \"b\"", and C:\My Dir\ becomes "C:\My Dir\\".
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (string.IsNullOrEmpty(arg) || arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return arg;
            }
            // Doubles any backslashes that come just before a quote and then escapes the quote, so
            // the backslashes and the quote both survive parsing.
            var escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
            // Doubles trailing backslashes so the closing quote added below is not read as
            // escaped.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        private void WaitApplicationReady()
        {
            try
            {
                _bootstrapperReadyIndicator.WaitReady(TimeSpan.FromMinutes(ApplicationReadyWaitTimeoutMinutes));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to wait for application ready");
            }
        }

        private IEnumerable<string> FilterArgumentsForRestart()
        {
            // Skips the first element of the argument array and forwards only the remaining ones.
            var args = _environment.GetCommandLineArgs().Skip(1);
            return args.Where(arg => !arg.StartsWith(OriginalFileNamePrefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Appended to every restart: SelfUpdate=false and AllowMultipleInstances=true.
        /// </summary>
        private static IEnumerable<string> AdditionalArguments => new[] { "SelfUpdate=false", "AllowMultipleInstances=true" };
    }
}
