/*
 * Blocks the calling thread until another process signals a named manual-reset event, or until the
 * timeout passes, and returns whether the signal arrived.
 */
using System;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using global::DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core;

[ExportEx(typeof(ISpotlightReadyIndicator))]
public class SpotlightReadyIndicator : ISpotlightReadyIndicator
{
    private const string SpotlightAfterInstallPageIsShownEventName = "Dalrotia.Spotlight.AfterInstallPageIsShown";
    private readonly ILogger _logger;

    public SpotlightReadyIndicator(ILogger<SpotlightReadyIndicator> logger)
    {
        _logger = logger;
    }

    public bool WaitUntilAfterInstallPageIsShown(TimeSpan waitTimeout)
    {
        try
        {
            // The named constructor opens the event or creates it unsignalled, so waiting works
            // even before the UI creates it. Manual reset keeps it set once signalled, so a signal
            // that arrives before this wait still counts.
            using (var stepFinishedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, SpotlightAfterInstallPageIsShownEventName))
            {
                _logger.Info("Start waiting until Dalrotia Security is opened");

                return stepFinishedEvent.WaitOne(waitTimeout);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Waiting for Dalrotia Security failed");
            // A failure to create or wait on the event is reported as not shown rather than
            // thrown.
            return false;
        }
    }
}
