/*
 * Waits up to the given timeout for the after-install page and returns a bool.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core
{
    public interface ISpotlightReadyIndicator
    {
        bool WaitUntilAfterInstallPageIsShown( TimeSpan waitTimeout );
    }
}
