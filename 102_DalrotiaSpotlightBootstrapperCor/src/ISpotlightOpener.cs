/*
 * UI launch contract made of a capability flag, asynchronous launches with optional arguments and
 * completion callback, and a launch that opens the after-install page.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core
{
    public interface ISpotlightOpener
    {
        bool CanLaunchUi { get; }
        void LaunchUiAsync( Action onCompletion = null );
        void LaunchUiAsync( string arguments = null, Action onCompletion = null );
        void LaunchUiWithAfterInstallPageAsync( Action onCompletion = null );
    }
}
