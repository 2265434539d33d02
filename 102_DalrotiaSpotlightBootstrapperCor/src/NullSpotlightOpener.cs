/*
 * An ISpotlightOpener that launches nothing. It reports that the UI can launch, and each launch
 * method only invokes the completion callback, synchronously and only when one is given.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core;

public class NullSpotlightOpener : ISpotlightOpener
{
    public bool CanLaunchUi => true;

    public void LaunchUiAsync(Action onCompletion = null)
    {
        onCompletion?.Invoke();
    }

    public void LaunchUiAsync(string arguments, Action onCompletion)
    {
        onCompletion?.Invoke();
    }

    public void LaunchUiWithAfterInstallPageAsync(Action onCompletion)
    {
        onCompletion?.Invoke();
    }
}
