/*
 * Starts a UI executable, found under the architecture-dependent Program Files folder, as a
 * non-elevated process through a retry policy. When the retries are exhausted it falls back to a
 * runner from the secure runner factory. CanLaunchUi lets callers check first that the detector
 * reports a successful install during migration and that the executable exists. Both launch
 * overloads end in the same retry pipeline, which receives the caller's completion callback.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using global::DryIocAttributes;
using global::System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Core;

[ExportEx(typeof(IAvirastOpener))]
public class AvirastOpener : IAvirastOpener
{
    private readonly string _avirastPath;
    private readonly IAvirastDetector _avirastDetector;
    private readonly IProcessFactory _processFactory;
    private readonly IRetryPolicyBuilder _retryPolicyBuilder;
    private readonly IFileSystemUtils _fileSystemUtils;
    private readonly ILogger _logger;
    private readonly ISecureRunnerFactory _secureRunnerFactory;

    #region Construction

    public AvirastOpener(IAvirastDetector avirastDetector, IProcessFactory processFactory, IRetryPolicyBuilder retryPolicyBuilder, IEnvironment environment, IFileSystemUtils fileSystemUtils, ILogger<SpotlightOpener> logger, ISecureRunnerFactory secureRunnerFactory)
    {
        // The path is computed once here, so CanLaunchUi and every launch use the environment
        // value read at construction.
        _avirastPath = global::System.IO.Path.Combine(environment.OsArchitectureDependentProgramFilesPath, @"Dalrotia\Suite\DalrotiaUI.exe");
        _avirastDetector = avirastDetector;
        _processFactory = processFactory;
        _retryPolicyBuilder = retryPolicyBuilder;
        _fileSystemUtils = fileSystemUtils;
        _logger = logger;
        _secureRunnerFactory = secureRunnerFactory;
    }

    #endregion

    #region IAvirastOpener Members

    /// <summary>
    /// The &amp;&amp; short-circuits, so the file is only checked when the detector result is true.
    /// </summary>
    public bool CanLaunchUi => _avirastDetector.WasSuccessfullyInstalledDuringMigration() && _fileSystemUtils.FileExists(_avirastPath);

    public void LaunchUiAsync(Action onCompletion = null)
    {
        // Two arguments fit only the string overload, so this forwards with no arguments instead
        // of calling itself.
        LaunchUiAsync(null, onCompletion);
    }

    public void LaunchUiAsync(string arguments = null, Action onCompletion = null)
    {
        _logger.Info("Launching Avirast UI with arguments " + arguments);

        // The policy gets a two-second wait and a count of 2, and each failure is logged with its
        // attempt number. After the retries it runs FallBackStarted with the same arguments, and
        // onCompletion is handed to the policy rather than called here.
        _retryPolicyBuilder
            .WithWaitAndRetry(TimeSpan.FromSeconds(2), 2,
                (exception, i) => { _logger.Error(exception, $"Failed to start the process on {i} attempt"); })
            .WithFallback(() => { FallBackStarted(arguments); },
                exception => { _logger.Error(exception, "Failed to start the process with fallback"); })
            .WithCompletion(onCompletion)
            .Build()
            .ExecuteAsync(() => { _processFactory.CreateUnElevatedStarted(_avirastPath, arguments); });
    }

    #endregion

    private void FallBackStarted(string arguments)
    {
        var avirastContext = new ApplicationContext(_avirastPath, arguments);
        var runner = _secureRunnerFactory.Create();

        // The runner gets an empty callback, so nothing here reacts to its result; completion is
        // signalled only through the policy.
        runner.Run(avirastContext, delegate { });
    }
}
