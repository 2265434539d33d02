/*
 * Starts a UI executable under Program Files. It logs and tracks the launch and starts the tray
 * component, then tries a non-elevated start through a retry policy with a fallback start. It
 * reports to the event tracker which path succeeded. LaunchUiWithAfterInstallPageAsync adds
 * switches chosen from an experiment and from the secure browser install result. It also wraps the
 * caller's completion so that it first waits up to 20 seconds for the named event that
 * SpotlightReadyIndicator watches, then tracks the outcome.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.Retry;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using global::System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Core;

public class SpotlightOpener : ISpotlightOpener
{
    private readonly string _spotlightPath;
    private readonly IProcessFactory _processFactory;
    private readonly IRetryPolicyBuilder _retryPolicyBuilder;
    private readonly ISpotlightReadyIndicator _spotlightReadyIndicator;
    private readonly ILogger _logger;
    private readonly IEventTracker _eventTracker;
    private readonly ISpotlightSysTray _sysTray;
    private readonly IExperimentProvider _experimentProvider;
    private readonly ISecureBrowserInstallationResult _secureBrowserInstallationResult;

    #region Construction

    public SpotlightOpener(IProcessFactory processFactory, IRetryPolicyBuilder retryPolicyBuilder, ISpotlightReadyIndicator spotlightReadyIndicator, IEnvironment environment, IExperimentProvider experimentProvider, ILogger<SpotlightOpener> logger,
        IEventTracker eventTracker, ISpotlightSysTray sysTray, ISecureBrowserInstallationResult secureBrowserInstallationResult)
    {
        // Computed once at construction; CanLaunchUi and all launches use this same path.
        _spotlightPath = Path.Combine(environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Dalrotia\Security\Dalrotia.Spotlight.UI.Application.exe");
        _processFactory = processFactory;
        _retryPolicyBuilder = retryPolicyBuilder;
        _spotlightReadyIndicator = spotlightReadyIndicator;
        _logger = logger;
        _eventTracker = eventTracker;
        _sysTray = sysTray;
        _experimentProvider = experimentProvider;
        _secureBrowserInstallationResult = secureBrowserInstallationResult;
    }

    #endregion

    #region ISpotlightOpener Members

    /// <summary>
    /// LaunchUiAsync does not consult this, so callers that skip the check still attempt the start.
    /// </summary>
    public bool CanLaunchUi => File.Exists(_spotlightPath);

    public void LaunchUiAsync(Action onCompletion = null)
    {
        // Two arguments fit only the string overload, so this forwards with no arguments rather
        // than calling itself.
        LaunchUiAsync(null, onCompletion);
    }

    public void LaunchUiAsync(string arguments = null, Action onCompletion = null)
    {
        _logger.Info("Launching Spotlight UI using with arguments " + arguments);

        // Tracking and the tray start come before the start attempts, so both happen even when
        // every attempt fails; SpotlightSysTray.Start catches its own errors.
        _eventTracker.LaunchingUi(arguments);

        _sysTray.Start();

        // Currently there are issues when we want to open Spotlight as non-elevated after an installation
        // In some case the Spotlight immediately closed.
        // So we added here some waits, because testing would have taken forever in the original non-delayed way.
        // We try to start Spotlight in a non-elevated way. If it fails on first attempt, we wait 2 seconds and try again
        // If it fails again, we start it as elevated.
        _retryPolicyBuilder
            .WithWaitAndRetry(TimeSpan.FromSeconds(2), 2,
                (exception, i) => { _logger.Error(exception, $"Failed to start the process on {i} attempt"); })
            .WithFallback(() =>
            {
                // "Fallback" is tracked only after CreateStarted returns, so a throwing fallback
                // is logged by the handler below and not tracked as launched.
                _processFactory.CreateStarted(_spotlightPath, arguments, false);
                _eventTracker.UiLaunched(arguments, "Fallback");
            }, exception => { _logger.Error(exception, "Failed to start the process with fallback"); })
            .WithCompletion(onCompletion)
            .Build()
            .ExecuteAsync(() =>
            {
                // "Default" is tracked only when the unelevated start returns without throwing; an
                // exception skips it and goes to the retry handler.
                _processFactory.CreateUnElevatedStarted(_spotlightPath, arguments);
                _eventTracker.UiLaunched(arguments, "Default");
            });
    }

    public void LaunchUiWithAfterInstallPageAsync(Action onCompletion = null)
    {
        LaunchUiAsync(GetShowAfterInstallPageArguments(), () =>
        {
            // This runs as the policy's completion, so the wait of up to 20 seconds follows the
            // launch attempts. The caller's onCompletion runs after the wait returns, whether the
            // page was shown or the wait timed out.
            var isAfterInstallPageShown = _spotlightReadyIndicator.WaitUntilAfterInstallPageIsShown(TimeSpan.FromSeconds(20));
            _eventTracker.AfterInstallPageShown(isAfterInstallPageShown);
            onCompletion?.Invoke();
        });
    }

    private string GetShowAfterInstallPageArguments()
    {
        // Switches are appended with single spaces; with both checks true the result holds all
        // three switches in this order.
        var arguments = "/showAfterInstallPage";

        if (_experimentProvider.HasExperiment(KnownExperiments.SafeSearch))
        {
            arguments += " /OpenSafeSearchInstallAfterClose";
        }

        if (_secureBrowserInstallationResult.WasInstalledInCurrentSession)
        {
            arguments += " /OpenDalrotiaSecureBrowserAfterClose";
        }

        return arguments;
    }

    #endregion
}
