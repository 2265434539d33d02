/*
 * Reports whether the UI can launch and starts it asynchronously, with an optional completion
 * callback.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core
{
    public interface IAvirastOpener
    {
        bool CanLaunchUi { get; }
        void LaunchUiAsync( Action onCompletion = null );
    }
}
