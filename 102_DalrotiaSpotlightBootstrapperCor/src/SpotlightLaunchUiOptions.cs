/*
 * Bit flags for launch UI options; None means no flag is set.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core
{
    [Flags]
    public enum SpotlightLaunchUiOptions
    {
        None = 0,
        AfterInstallPage = 1 << 0
    }
}
